using UnityEngine;

/// <summary>
/// Attach this script to cameras that need to have a specific part of the screen within its camera's viewport.
/// This script is a more precise version of Unity's built-in screen-space CameraPixelRect script
/// (although there is no reason why you can't use both).
/// </summary>


[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
    public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

    Camera mCam;

    /// <summary>
    /// Cache the camera and find the source.
    /// </summary>

    void Start ()
    {
        mCam = camera;
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    /// <summary>
    /// Recalculate the camera's viewport rectangle.
    /// </summary>

    void LateUpdate ()
    {
		// Both corner markers are required. If either is missing, the camera keeps its last rect
		// and size.
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Builds a normalized 0..1 rect. The bottom-right corner supplies y because screen y
			// grows upward. Example: tl (100,500) and br (300,200) on a 400x800 screen give x
			// 0.25, y 0.25, w 0.5, h 0.375.
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			float size = fullSize * rect.height;

			// Writes only when the value differs, so the edit-mode LateUpdate leaves the camera
			// untouched when nothing moved.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
    }
}
