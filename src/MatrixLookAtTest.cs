/*
 * Turns this object once at start to face the target, then draws a blue ray to the target every
 * frame.
 */
using UnityEngine;

public class MatrixLookAtTest : MonoBehaviour
{
	public GameObject target;

	void Start()
	{
		Matrix4x4 matrix = Matrix4x4.LookAt(transform.position, target.transform.position, Vector3.up);
		transform.rotation = matrix.rotation;
	}
	
	void Update ()
	{
		Debug.DrawRay(transform.position, target.transform.position - transform.position, Color.blue);
	}
}
