/*
 * Each LateUpdate turns this object toward the target camera, or the main camera if none is set;
 * noPitchMode turns it only about the vertical axis.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	public Camera targetCamera;
	public bool noPitchMode  = false;

	private Vector3 _lookTarget;

	void Awake() {
		if (targetCamera == null) {
			targetCamera = Camera.main;
		}
	}
	
	void LateUpdate() {
		if (noPitchMode) {
			_lookTarget = targetCamera.transform.position - transform.position;
			_lookTarget.y = 0f;
			// Looks at the point opposite the camera with height removed, so local +Z points
			// horizontally away from the camera.
			transform.LookAt(transform.position - _lookTarget);
		} else {
			transform.LookAt(transform.position + targetCamera.transform.forward, targetCamera.transform.up);
		}
	}
}
