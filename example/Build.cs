/*
 * Helpers that assemble objects in code: Obj creates an object and parents it with a reset local
 * transform, and every other helper builds on it to add one component to a new child and set its
 * fields. Panels stay hidden unless the caller asks for them to be shown, and controls store the
 * script and method name a tap invokes.
 */
using System;
using UnityEngine;

/// <summary>Small helpers to put a scene's objects together in code, as the inspector would.</summary>
static class Build
{
	/// <summary>
	/// With a parent, the local transform is reset so the child sits at the parent's origin
	/// whatever the parent's pose. Without one, the object stays at the world origin.
	/// </summary>
	public static GameObject Obj(string name, Transform parent) {
		GameObject go = new GameObject(name);
		if (parent != null) {
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		return go;
	}

	public static GameObject Obj(string name, Transform parent, Vector3 localPosition) {
		GameObject go = Obj(name, parent);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static T Add<T>(string name, Transform parent) where T : Component {
		return Obj(name, parent).AddComponent<T>();
	}

	public static UIPanel Panel(string name, Transform parent, bool shown = false) {
		UIPanel p = Add<UIPanel>(name, parent);
		// Only shown panels are brought in. Game.Shown reads broughtIn to decide whether anything
		// under a panel can be tapped.
		if (shown) p.BringIn();
		return p;
	}

	public static SpriteText Text(string name, Transform parent, string text = "") {
		SpriteText t = Add<SpriteText>(name, parent);
		t.Text = text;
		return t;
	}

	public static T Control<T>(string name, Transform parent, MonoBehaviour script, string method) where T : UIControl {
		T c = Add<T>(name, parent);
		c.scriptWithMethodToInvoke = script;
		// A null method name becomes an empty string, so a button without a target stores no
		// method name.
		c.methodToInvoke = method ?? string.Empty;
		return c;
	}

	public static UIButton Button(string name, Transform parent, MonoBehaviour script = null, string method = null) {
		return Control<UIButton>(name, parent, script, method);
	}

	public static UIRadioBtn Radio(string name, Transform parent, MonoBehaviour script = null, string method = null) {
		return Control<UIRadioBtn>(name, parent, script, method);
	}

	/// <summary>The on and off radio pair of a setting ("Music", "Sound"), tapping switchMusicOn and
	/// so on.</summary>
	public static UIRadioBtn[] OnOff(string setting, Transform parent, MonoBehaviour script) {
		// The pair is returned in the order on, then off.
		Transform pair = Obj(setting, parent).transform;
		return new[] { Radio(setting + "On", pair, script, "switch" + setting + "On"), Radio(setting + "Off", pair, script, "switch" + setting + "Off") };
	}

	public static QuestionDialogScript Dialog(string name, Transform parent, bool withCancel) {
		QuestionDialogScript d = Panel(name, parent).gameObject.AddComponent<QuestionDialogScript>();
		d.messageLabel = Text("Message", d.transform);
		// No script or method is attached here. Without cancel there is a single Ok button and
		// cancelButton is left unset.
		d.okButton = Button(withCancel ? "Yes" : "Ok", d.transform);
		if (withCancel) d.cancelButton = Button("No", d.transform);
		return d;
	}

	public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false) {
		BoxCollider b = go.AddComponent<BoxCollider>();
		b.size = size;
		b.isTrigger = trigger;
		return b;
	}

	public static Color Rgb(float r, float g, float b) { return new Color(r, g, b, 1f); }
}
