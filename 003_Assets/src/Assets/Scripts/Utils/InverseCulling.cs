/*
 * Flips triangle culling for this camera only: it sets GL.invertCulling before the camera renders
 * and restores the saved value afterwards.
 */
using UnityEngine;

[
    ExecuteInEditMode,
    RequireComponent(typeof(Camera))
]
public class InverseCulling : MonoBehaviour
{
    #region Implementation

    private bool oldCulling;

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void OnPreRender()
    {
        if (this.enabled)
        {
            oldCulling = GL.invertCulling;
            GL.invertCulling = true;
        }
    }

    void OnPostRender()
    {
        if (this.enabled)
        {
            GL.invertCulling = oldCulling;
        }
    }

    #endregion Implementation
}
