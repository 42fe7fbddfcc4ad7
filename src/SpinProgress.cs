/*
 * Rotates the object each frame by _spinSpeed degrees per second about its local axes.
 */
using UnityEngine;

public class SpinProgress : MonoBehaviour {
	public Vector3 _spinSpeed;

	void Update () {
		transform.Rotate (_spinSpeed * Time.deltaTime);
	}
}
