using UnityEngine;

/// <summary>
/// Attaching this script to a camera will make it, and make it only draw the specified rectangle on the screen.
/// This can be used to implement a split screen effect, implement mini-maps, and other effects.
/// </summary>

#if UNITY_3_5
[ExecuteInEditMode]
#else
[ExecuteInEditMode, RequireComponent(typeof(Camera))]
#endif
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    /// <summary>
    /// Camera whose viewport will be set to the selected screen rectangle.
    /// </summary>

    public Camera sourceCamera;

    /// <summary>
    /// Top-left of the camera's viewport rectangle.
    /// </summary>

    public Transform topLeft;

    /// <summary>
    /// Bottom-right corner of the viewport rectangle.
    /// </summary>

    public Transform bottomRight;

    /// <summary>
    /// When using 2D mode the size of the viewport is specified using the height of the camera.
    /// When in 2D mode, you can specify orthographic camera size that the viewport would have if it were attached to the root.
    /// </summary>

    public float fullSize = 1f;

    // Reference to the camera.
    private Camera mCam;

    /// <summary>
    /// Cache the camera and grab the source camera.
    /// </summary>

    void Start()
    {
        mCam = GetComponent<Camera>();
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    /// <summary>
    /// Update each frame.
    /// </summary>

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            if (topLeft.gameObject.activeInHierarchy)
            {
                Vector3 vTL = sourceCamera.WorldToScreenPoint(topLeft.position);
                Vector3 vBR = sourceCamera.WorldToScreenPoint(bottomRight.position);
                var rect = new Rect(
                    vTL.x / Screen.width,
                    vBR.y / Screen.height,
                    (vBR.x - vTL.x) / Screen.width,
                    (vTL.y - vBR.y) / Screen.height);

                float size = fullSize * rect.height;
                if (rect != mCam.rect) mCam.rect = rect;
                if (mCam.orthographicSize != size) mCam.orthographicSize = size;
                mCam.enabled = true;
            }
            else
            {
                mCam.enabled = false;
            }
        }
    }
}
