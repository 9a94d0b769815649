/*
 * Sets GL.wireframe to the component's enabled state both before and after this camera renders.
 */
using UnityEngine;

[
    ExecuteInEditMode,
    RequireComponent(typeof(Camera))
]
public class Wireframe : MonoBehaviour
{
    #region Implementation

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void OnPreRender()
    {
        GL.wireframe = this.enabled;
    }

    void OnPostRender()
    {
        GL.wireframe = this.enabled;
    }

    #endregion Implementation
}
