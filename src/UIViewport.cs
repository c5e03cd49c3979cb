/*
 * Fits this camera's screen rectangle to the area between two marker transforms as seen by a
 * source camera, so the camera draws into that part of the screen. Each frame the markers are
 * projected to pixels, turned into a normalized viewport rect, and the orthographic size is scaled
 * to the rect height; the camera turns off while the top-left marker is inactive.
 */
using UnityEngine;

/// <summary>
/// This script, when attached to the camera, will allow you to use the specified source camera
/// as a viewport.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start() {
		mCam = GetComponent<Camera>();
		if (sourceCamera == null)
			sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null) {
			if (topLeft.gameObject.activeInHierarchy) {
				Vector3 offs1 = sourceCamera.WorldToScreenPoint (topLeft.position);
				Vector3 offs2 = sourceCamera.WorldToScreenPoint (bottomRight.position);
				// Screen y grows upward, so the bottom-right marker gives the rect's bottom edge.
				// With a 1000x500 screen, topLeft at (100,400) and bottomRight at (300,100), the
				// rect is (0.1, 0.2, 0.2, 0.6) and h = fullSize * 0.6.
				Rect rect = new Rect (offs1.x / Screen.width, offs2.y / Screen.height, (offs2.x - offs1.x) / Screen.width, (offs1.y - offs2.y) / Screen.height);
				float h = fullSize * rect.height;
			
				if (rect != mCam.rect)
					mCam.rect = rect;
			
				if (mCam.orthographicSize != h)
					mCam.orthographicSize = h;
			
				mCam.enabled = true;
			} else {
				mCam.enabled = false;
			}
		}
	}
}
