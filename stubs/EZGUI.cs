// Stand-in for the EZ GUI controls the scripts are built on. Panels remember whether they are
// brought in or dismissed (transitions are data, not animation), texts and states are kept,
// delegates are stored and called; nothing is drawn. Tap and DragDrop are how a host feeds them
// a player's input.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZDragDropDelegate(EZDragDropParams parms);

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	string name { get; set; }
	object Data { get; set; }
	bool DropHandled { get; set; }
}

public interface IUIListObject : IUIObject { }

public enum EZDragDropEvent { Begin, Update, DragEnter, DragExit, Dropped, Cancelled, CancelDone }

public struct EZDragDropParams
{
	public EZDragDropEvent evt;
	public IUIObject dragObj;

	public EZDragDropParams(EZDragDropEvent evt, IUIObject dragObj) { this.evt = evt; this.dragObj = dragObj; }
}

[Serializable]
public class AnimParams
{
	public Color color;
	public Color color2;
	public Vector3 vec;
	public Vector3 vec2;
}

[Serializable]
public class EZTransition
{
	public AnimParams[] animParams = { new AnimParams(), new AnimParams(), new AnimParams() };
}

[Serializable]
public class EZTransitionList
{
	// Bring in forward, bring in back, dismiss forward, dismiss back.
	public EZTransition[] list = { new EZTransition(), new EZTransition(), new EZTransition(), new EZTransition() };
}

/// <summary>What the tappable controls share: enabled flag, data, the inspector's method and the
/// value-changed delegates.</summary>
public class UIControl : MonoBehaviour, IUIListObject
{
	public bool controlIsEnabled = true;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = string.Empty;
	public int state;
	public object Data { get; set; }
	public bool DropHandled { get; set; }
	EZValueChangedDelegate valueChanged;

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { valueChanged += del; }

	public virtual void SetState(int s) { state = s; }

	/// <summary>A tap: the inspector's method on its script, then the value-changed delegates.</summary>
	public virtual void Tap() {
		if (scriptWithMethodToInvoke != null && methodToInvoke.Length > 0) {
			EngineHost.Send(scriptWithMethodToInvoke.gameObject, methodToInvoke, null);
		}
		if (valueChanged != null) valueChanged(this);
	}
}

public class UIButton : UIControl
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public Color color = Color.white;
	public float width = 1f;
	public float height = 1f;
	public bool isDraggable;
	public GameObject DropTarget;
	EZDragDropDelegate dragDrop;

	public void SetSize(float width, float height) {
		this.width = width;
		this.height = height;
	}

	public void AddDragDropDelegate(EZDragDropDelegate del) { dragDrop += del; }

	/// <summary>A drag-and-drop event on this control, passed to its delegates.</summary>
	public void DragDrop(EZDragDropEvent evt) {
		if (dragDrop != null) dragDrop(new EZDragDropParams(evt, this));
	}
}

public class UIRadioBtn : UIControl
{
	public enum CONTROL_STATE { True, False, Disabled }

	// A tapped radio button turns on and the others under the same parent turn off.
	public override void Tap() {
		if (transform.parent != null) {
			foreach (UIRadioBtn other in transform.parent.GetComponentsInChildren<UIRadioBtn>()) {
				if (other.transform.parent == transform.parent) other.SetState((int)CONTROL_STATE.False);
			}
		}
		SetState((int)CONTROL_STATE.True);
		base.Tap();
	}
}

public class SpriteText : MonoBehaviour
{
	public string text = string.Empty;
	public float characterSize = 1f;

	public string Text { get { return text; } set { text = value; } }

	public void SetCharacterSize(float size) { characterSize = size; }
}

public class UITextField : UIControl
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);

	public string text = string.Empty;
	ValidationDelegate validator;

	public string Text {
		get { return text; }
		set {
			int insertion = value.Length;
			text = validator != null ? validator(this, value, ref insertion) : value;
		}
	}

	public void SetValidationDelegate(ValidationDelegate del) { validator = del; }
}

public class UIPanel : MonoBehaviour
{
	public EZTransitionList transitions = new EZTransitionList();
	public bool broughtIn;

	public EZTransitionList Transitions { get { return transitions; } }

	public void BringIn() { broughtIn = true; }
	public void Dismiss() { broughtIn = false; }

	public void MakeChild(GameObject go) { go.transform.parent = transform; }
	public void RemoveChild(GameObject go) { go.transform.parent = null; }
}

/// <summary>Shows one of the panels under it at a time, in child order.</summary>
public class UIPanelManager : MonoBehaviour
{
	int current = -1;

	List<UIPanel> Panels() {
		List<UIPanel> l = new List<UIPanel>();
		foreach (Transform t in transform) {
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null) l.Add(p);
		}
		return l;
	}

	public void BringIn(int index) {
		List<UIPanel> panels = Panels();
		if (current >= 0 && current < panels.Count) panels[current].Dismiss();
		current = index;
		panels[index].BringIn();
	}

	public void MoveForward() {
		if (current + 1 < Panels().Count) BringIn(current + 1);
	}

	public void MoveBack() {
		if (current > 0) BringIn(current - 1);
	}

	public void Dismiss() {
		List<UIPanel> panels = Panels();
		if (current >= 0 && current < panels.Count) panels[current].Dismiss();
		current = -1;
	}
}

/// <summary>A list whose items are the list objects under it, in child order.</summary>
public class UIScrollList : MonoBehaviour
{
	public delegate void ItemSnappedDelegate(IUIListObject item);

	public int snappedItem = -1;
	ItemSnappedDelegate snapped;

	public void AddItemSnappedDelegate(ItemSnappedDelegate del) { snapped += del; }

	public void ScrollToItem(int index, float scrollTime) {
		List<IUIListObject> items = new List<IUIListObject>();
		foreach (Transform t in transform) {
			IUIListObject item = t.GetComponent<IUIListObject>();
			if (item != null) items.Add(item);
		}
		if (index < 0 || index >= items.Count) return;
		snappedItem = index;
		if (snapped != null) snapped(items[index]);
	}
}

public class EZScreenPlacement : MonoBehaviour
{
	public Vector3 screenPos;

	// Puts the object where its screen position says, through the GUI camera if there is one.
	public void PositionOnScreen() {
		Camera cam = null;
		foreach (Camera c in (Camera[])UnityEngine.Object.FindObjectsOfType(typeof(Camera))) {
			if (c.orthographic) cam = c;
		}
		if (cam != null) transform.position = cam.ScreenToWorldPoint(screenPos);
	}
}
