/*
 * Each frame turns this object's forward toward the target by at most speed times the frame time,
 * in radians, and draws a blue ray to it.
 */
using UnityEngine;

public class RotateTowardsTest : MonoBehaviour
{
	public GameObject target;
	public float speed;
	
	void Update ()
	{
		float step = speed * Time.deltaTime;
		// A max magnitude change of 0 keeps the new direction as long as forward.
		Vector3 newDir = Vector3.RotateTowards(transform.forward, target.transform.position - transform.position, step, 0);
		transform.rotation = Quaternion.LookRotation(newDir);
		Debug.DrawRay(transform.position, target.transform.position - transform.position, Color.blue);
	}
}
