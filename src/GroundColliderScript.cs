/*
 * Handles GUI items dropped on the ground. When the drag system reports a drop, GameEngine checks
 * the item's position against the ground with the flag true, and a mine, fog or air raid is
 * created at the returned point for the normal player. If that check fails, only fog and bombs
 * retry it with the flag false, so mines need the first check to pass. A handled drop is marked on
 * the drag object and reported to the DraggedGUIItem on its parent.
 */
using UnityEngine;

public class GroundColliderScript : MonoBehaviour {

	protected GameEngine gameEngine;

	// Use this for initialization
	void Start () {
		// GameEngine is looked up by object name, so a scene object named exactly GameEngine must
		// exist.
		this.gameEngine = GameObject.Find("GameEngine").GetComponent<GameEngine>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter(Collision collision)
	{

	}

	private void OnEZDragDrop(EZDragDropParams parms)
	{
		if (parms.evt == EZDragDropEvent.Dropped)
		{
			DraggedItemData dragItemData = (DraggedItemData)(parms.dragObj.Data);

			bool wasDropped = false;
			Vector3 point;
			if (this.gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out point, true))
			{
				if (dragItemData.type == TechnologyType.MINE)
				{
					this.gameEngine.createMineInPosition(point, this.gameEngine.getNormalPlayerManager());

					wasDropped = true;
				}
				else if (dragItemData.type == TechnologyType.FOG)
				{
					this.gameEngine.createFogInPosition(point, this.gameEngine.getNormalPlayerManager());
					wasDropped = true;
				}
				else if (dragItemData.type == TechnologyType.BOMBS)
				{
					this.gameEngine.createAirRaid(point, this.gameEngine.getNormalPlayerManager());
					wasDropped = true;
				}
			}
			else
			{
				if (dragItemData.type == TechnologyType.BOMBS)
				{
					if (this.gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out point, false))
					{
						this.gameEngine.createAirRaid(point, this.gameEngine.getNormalPlayerManager());
						wasDropped = true;
					}
				}
				else if (dragItemData.type == TechnologyType.FOG)
				{
					if (this.gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out point, false))
					{
						this.gameEngine.createFogInPosition(point, this.gameEngine.getNormalPlayerManager());
						wasDropped = true;
					}
				}
			}

			if (wasDropped)
			{
				parms.dragObj.DropHandled = true;
				Debug.Log(parms.dragObj.name+" was dropped!");
				DraggedGUIItem draggedItem = parms.dragObj.transform.parent.GetComponent<DraggedGUIItem>();
				draggedItem.handleItemDropped();
			}
		}
	}
}
