/*
 * Invisible graphic that accepts raycasts at every point of its rect and draws no mesh.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class ClickableRect : Graphic, ICanvasRaycastFilter {

		public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
			{ return true; }

		protected override void UpdateGeometry() {  
			canvasRenderer.SetMesh(null);
		}
	}
}
