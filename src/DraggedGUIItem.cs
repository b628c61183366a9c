/*
 * Tracks a stock count for one technology item and lets the player drag a copy of it out of the
 * GUI. Drag events from the dragged button reach OnEZDragDrop. Starting a drag takes one from the
 * count and cancelling puts it back. handleItemDropped swaps the dropped button for a fresh one at
 * the icon's position. The icon button always mirrors the count, while the dragged button is
 * switched only when updateDragged is true.
 */
using UnityEngine;

public class DraggedItemData {
	/// <summary>
	/// Set as the dragged button's Data at drag start, so whatever receives the drop can tell which
	/// technology was dragged.
	/// </summary>
	public TechnologyType type;

	public DraggedItemData(TechnologyType type) {
		this.type = type;
	}
}

public class DraggedGUIItem : MonoBehaviour {
	public UIButton draggedButton;
	public UIButton iconButton;
	public GameObject buttonPrefab;
	public SpriteText labelText;
	
	protected Vector3 initialPosition;
	protected Quaternion initialRotation;
	
	protected int remainingValue;
	
	public TechnologyType itemType;

	// Use this for initialization
	void Start () {
		draggedButton.AddDragDropDelegate(OnEZDragDrop);
		initialPosition = draggedButton.transform.position;
		initialRotation = draggedButton.transform.rotation;
	}
	
	/// <summary>
	/// A count of zero or less disables both buttons. Passing updateDragged false leaves the button
	/// being dragged untouched, so a drag in progress is not cut off.
	/// </summary>
	public void updateValue(int val, bool updateDragged = true) {
		remainingValue = val;
		labelText.Text = "" + val;
		if (val > 0) {
			iconButton.SetState((int)UIButton.CONTROL_STATE.NORMAL);
			iconButton.controlIsEnabled = true;	
			if (updateDragged) {
				draggedButton.SetState((int)UIButton.CONTROL_STATE.NORMAL);
				draggedButton.controlIsEnabled = true;
				draggedButton.isDraggable = true;	
			}
		} else {
			iconButton.SetState((int)UIButton.CONTROL_STATE.DISABLED);
			iconButton.controlIsEnabled = false;
			if (updateDragged) {
				draggedButton.SetState((int)UIButton.CONTROL_STATE.DISABLED);
				draggedButton.controlIsEnabled = false;
				draggedButton.isDraggable = false;
			}
		}
	}
	
	protected void handleItemDragStart() {
		// Example: with 1 left the count drops to 0 and the icon greys out, yet the dragged button
		// stays enabled for the current drag.
		updateValue(remainingValue - 1, false);
		draggedButton.Data = new DraggedItemData(itemType);
	}
	
	protected void handleItemDragCanceled() {
		updateValue(remainingValue + 1, false);
	}
	
	public void handleItemDropped() {
		UIPanel panel = draggedButton.GetComponent<UIPanel>();
		EZTransition transit = panel.Transitions.list[2];
		transit.animParams[0].vec = new Vector3(0.0f,0.0f,0.0f);
		transit.animParams[0].vec2 = new Vector3(0.0f,0.0f,0.0f);
		panel.Dismiss();
		// The one-second delay keeps the old button alive while its panel is dismissed. The
		// replacement is spawned at the icon, offset by -0.5 on z.
		Destroy(draggedButton.gameObject,1.0f);
		Vector3 newButtonPosition = new Vector3(iconButton.transform.position.x,iconButton.transform.position.y,iconButton.transform.position.z - 0.5f);
		GameObject newButton = (GameObject)GameObject.Instantiate(buttonPrefab, newButtonPosition, initialRotation);
		newButton.transform.parent = transform;
		draggedButton = newButton.GetComponent<UIButton>();
		draggedButton.AddDragDropDelegate(OnEZDragDrop);
		// Re-applies the current count to the new button, so it starts disabled and undraggable
		// when none are left.
		updateValue(remainingValue, true);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	private void OnEZDragDrop(EZDragDropParams parms) {
		switch (parms.evt) {
		case EZDragDropEvent.Begin:
			handleItemDragStart();
			break;
		case EZDragDropEvent.Update:
			break;
		case EZDragDropEvent.DragEnter:
			break;
		case EZDragDropEvent.DragExit:
			break;
		case EZDragDropEvent.CancelDone:
			if (draggedButton.DropTarget != null) {
                Debug.Log("Dropped: " + draggedButton.DropTarget.name);
            }	
			if (parms.dragObj.DropHandled) {
            }
			break;
		case EZDragDropEvent.Dropped:
			UIPanel panel = draggedButton.GetComponent<UIPanel>();
			panel.Dismiss();
			break;
		case EZDragDropEvent.Cancelled:
			handleItemDragCanceled();
			break;
		}
}
}
