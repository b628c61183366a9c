/*
 * Base for components that something else starts through startItem.
 */
using UnityEngine;

abstract public class StartableItem : MonoBehaviour {
	abstract public void startItem ();
}
