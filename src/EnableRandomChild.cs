/*
 * Each time the object is enabled, activates one random child and deactivates all the others.
 */
using UnityEngine;

public class EnableRandomChild : MonoBehaviour {
	// Use this for initialization
	void OnEnable () {
		if (transform.childCount == 0) {
			return;
		}

		int index = Random.Range(0, transform.childCount);
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(i == index);
		}
	}
}
