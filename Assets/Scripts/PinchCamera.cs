/*
 * Zooms the camera between two preset local positions. A two-finger pinch or the mouse wheel
 * chooses the target transform, and each frame Update moves camTransform a fifth of the remaining
 * way toward it, then clears the target once close.
 */
using UnityEngine;

[System.Serializable]
public class PinchCamera : MonoBehaviour
{
	public Transform camTransform;
	public Transform camZoomOutTransform;
	public Transform camZoomInTransform;
	private Transform currentCamZoom;

	private float minPinchSpeed = 5.0f;
	private float varianceInDistances = 5.0f;
	private float touchDelta = 0.0f;
	private Vector2 prevDist = new Vector2(0,0);
	private Vector2 curDist = new Vector2(0,0);
	private float speedTouch0;
	private float speedTouch1;
	
	public void Start ()
	{
		zoomIn();
	}

	public void zoomOut ()
	{
		currentCamZoom = camZoomOutTransform;
	}

	public void zoomIn ()
	{
		currentCamZoom = camZoomInTransform;	
	}

	public void Update()
	{
		if(Input.touchCount == 2)
		{
			// Both touches must move in the same frame for a pinch to be considered.
			if(Input.GetTouch(0).phase == TouchPhase.Moved && Input.GetTouch(1).phase == TouchPhase.Moved)
			{		
				curDist = Input.GetTouch(0).position - Input.GetTouch(1).position;
				prevDist = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
				touchDelta = curDist.magnitude - prevDist.magnitude;
				speedTouch0 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
				speedTouch1 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;

				// touchDelta is this frame's change in finger distance. With the variance of 5,
				// only a shrink of at least 4 pixels zooms out and anything else zooms in,
				// provided both fingers move faster than 5 pixels per second. Example: distance
				// 100 to 90 gives -10 + 5 = -5, so zoom out.
				if (touchDelta + varianceInDistances <= 1 && speedTouch0 > minPinchSpeed && speedTouch1 > minPinchSpeed)
				{
					zoomOut();
				}
				else if(touchDelta + varianceInDistances > 1 && speedTouch0 > minPinchSpeed && speedTouch1 > minPinchSpeed)
				{
					zoomIn();
				}
			}			
		}
		
		var scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll > 0)
		{
			zoomIn();
		}
		else if (scroll < 0)
		{
			zoomOut();
		}

		if ( currentCamZoom )
		{
			// Each frame covers 20% of the gap, so a 1-unit gap leaves 0.8, then 0.64. Once every
			// axis step is under 0.001, the target is dropped and the easing stops.
			var diffX = (currentCamZoom.localPosition.x - camTransform.localPosition.x) * 0.2f;
			var diffY = (currentCamZoom.localPosition.y - camTransform.localPosition.y) * 0.2f;
			var diffZ = (currentCamZoom.localPosition.z - camTransform.localPosition.z) * 0.2f;

			camTransform.localPosition = new Vector3 (camTransform.localPosition.x + diffX, camTransform.localPosition.y + diffY, camTransform.localPosition.z + diffZ);

			if (diffX < 0.001f && diffX > -0.001f && diffY < 0.001f && diffY > -0.001f && diffZ < 0.001f && diffZ > -0.001f)
				currentCamZoom = null;
		}
	}
}
