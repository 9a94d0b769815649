/*
 * Gives the attached camera an asymmetric perspective projection built from its field of view,
 * aspect and clip planes, with the frustum window shifted by normalizedProjectionCenter. Awake
 * only caches the camera. The owner must call UpdateProjectionMatrix after changing the center or
 * camera settings for them to take effect.
 */
using UnityEngine;

[
    ExecuteInEditMode,
    RequireComponent(typeof(Camera))
]
public class OffCenterProjection : MonoBehaviour
{
    #region Variables

    protected Camera offCenterCamera;

    public Vector2 normalizedProjectionCenter = Vector2.zero; // 0.0f in both axes is the symmetric projection, -1.0f and 1.0f move the center to the edges.

    #endregion Variables


    #region Main Functionality

    private void Awake()
    {
        offCenterCamera = GetComponent<Camera>();
    }

    public void UpdateProjectionMatrix()
    {
        // Half the frustum height at the near plane: with near 0.3 and a 60 degree field of view
        // this is 0.3 × tan 30° ≈ 0.173.
        float halfHalf = offCenterCamera.nearClipPlane * Mathf.Tan(offCenterCamera.fieldOfView * Mathf.Deg2Rad / 2);

        // Dimensions:
        float yLow = -halfHalf;
        float yHigh = halfHalf;
        float xLow = yLow * offCenterCamera.aspect;
        float xHigh = -xLow;

        // Asymmetry:
        xLow -= xLow * normalizedProjectionCenter[0];
        // With center x 0.5 and half-width w, left becomes -0.5w and right 1.5w. The width stays
        // 2w, and the window shifts by a quarter of it. A value of 1.0 puts the view axis on the
        // left edge.
        xHigh += xHigh * normalizedProjectionCenter[0];
        yLow -= yLow * normalizedProjectionCenter[1];
        yHigh += yHigh * normalizedProjectionCenter[1];

        Matrix4x4 m = PerspectiveOffCenter(xLow, xHigh, yLow, yHigh, offCenterCamera.nearClipPlane, offCenterCamera.farClipPlane);

        offCenterCamera.projectionMatrix = m;
    }

    // Compute projection matrix as per https://community.khronos.org/t/deriving-asymmetric-perspective-projection-matrix/67850:
    private static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        // These scales map the near-plane window onto clip space from -1 to 1 on each axis.
        float xScaling = 2 * near / (right - left);
        float yScaling = 2 * near / (top - bottom);

        // Nonuniform offsets for offCenter rendering.
        float xOffset = (right + left) / (right - left);
        // The offsets are zero for a symmetric window; for left -0.5w and right 1.5w the x offset
        // is 0.5, the normalized center.
        float yOffset = (top + bottom) / (top - bottom);

        // These depth terms map view depth from -near to -far onto -1..1, as in OpenGL.
        float zx = -(far + near) / (far - near);
        float zw = -(2 * far * near) / (far - near);

        float wScale = -1; // w should be inverse of view space depth.

        Matrix4x4 m = new Matrix4x4();

        // Classic glPerspective matrix (given transposed).
        m[0, 0] = xScaling;
        m[0, 1] = 0;
        m[0, 2] = xOffset;
        m[0, 3] = 0;

        m[1, 0] = 0;
        m[1, 1] = yScaling;
        m[1, 2] = yOffset;
        m[1, 3] = 0;

        m[2, 0] = 0;
        m[2, 1] = 0;
        m[2, 2] = zx;
        m[2, 3] = zw;

        m[3, 0] = 0;
        m[3, 1] = 0;
        // This entry makes clip w equal to minus view-space z, for a camera looking down -z.
        m[3, 2] = wScale;
        m[3, 3] = 0;

        return m;
    }

    #endregion Main Functionality
}
