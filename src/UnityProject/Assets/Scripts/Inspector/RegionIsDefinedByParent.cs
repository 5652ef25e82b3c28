/*
 * Accepts raycasts on this UI object only inside the screen rectangle of its parent's
 * RectTransform, and rejects all of them if the parent has none.
 */
using UnityEngine;

public class RegionIsDefinedByParent : MonoBehaviour, ICanvasRaycastFilter {
    
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera ) {
		var rectTransform = transform.parent.GetComponent<RectTransform>();
		if( rectTransform == null ) return false;
		return RectTransformUtility.RectangleContainsScreenPoint( rectTransform, sp );
	}
	
}
