/*
 * At Start, shifts this renderer's render queue by drawOrderOffset; Renderer.material gives this
 * renderer its own material copy.
 */
using UnityEngine;

public class ChangeDrawOrder : MonoBehaviour {
	[SerializeField] private int drawOrderOffset;

	// Use this for initialization
	void Start () {
		Renderer myRenderer = GetComponent<Renderer>();
		if (myRenderer != null) {
			Material myMaterial = myRenderer.material;
			if (myMaterial != null) {
				myMaterial.renderQueue += drawOrderOffset;
			}
		}
	}
}
