/*
 * Logs a message when Unity reports a mouse press on this object's collider.
 */
using UnityEngine;

public class TestMouseEvent : MonoBehaviour
{
	private void OnMouseDown()
	{
		Debug.Log("Mouse event detected.");
	}
}
