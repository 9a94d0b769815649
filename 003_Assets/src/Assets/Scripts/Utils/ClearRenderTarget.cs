using UnityEngine;
using UnityEngine.Rendering;


/// <summary>
/// Camera component, also active in edit mode, that clears the color and/or depth buffer before
/// opaque rendering by attaching a command buffer to the camera. Each setting change, enable and
/// disable goes through ReconfigureCommandBuffer. That method detaches the buffer from both the
/// forward and the deferred event. If the component is enabled and something needs clearing, it
/// then refills the buffer and attaches it to the event that matches the camera's current rendering
/// path.
/// </summary>
[
    ExecuteInEditMode,
    DisallowMultipleComponent,
    RequireComponent(typeof(Camera))
]
public class ClearRenderTarget : MonoBehaviour
{
    #region Editor facing API

    [SerializeField]
    private Camera cameraComponent;
    [SerializeField]
    private CommandBuffer commandBuffer;

    [SerializeField, Header("Color Buffer")]
    private bool clearColor = true;

    [SerializeField]
    private Color clearColorValue = Color.black;

    [SerializeField, Header("Depth Buffer")]
    private bool clearDepth = true;

    [SerializeField, Range(0.0f, 1.0f)]
    private float clearDepthValue = 1.0f;



    public bool ClearColor
    {
        get
        {
            return clearColor;
        }
        set
        {
            // The buffer is rebuilt only on a real change, so assigning the same value does not
            // detach and re-attach it.
            if (clearColor != value)
            {
                clearColor = value;
                ReconfigureCommandBuffer();
            }
        }
    }

    public Color ClearColorValue
    {
        get
        {
            return clearColorValue;
        }
        set
        {
            if (clearColorValue != value)
            {
                clearColorValue = value;
                ReconfigureCommandBuffer();
            }
        }
    }

    public bool ClearDepth
    {
        get
        {
            return clearDepth;
        }
        set
        {
            if (clearDepth != value)
            {
                clearDepth = value;
                ReconfigureCommandBuffer();
            }
        }
    }

    public float ClearDepthValue
    {
        get
        {
            return clearDepthValue;
        }
        set
        {
            if (clearDepthValue != value)
            {
                clearDepthValue = value;
                ReconfigureCommandBuffer();
            }
        }
    }

    /// <summary>
    /// Set clear values in a single call, to avoid extraneous invalidations when updatnig parameters individually.
    /// </summary>
    public void ClearSettings(bool clearColor, Color clearColorValue, bool clearDepth = true, float clearDepthValue = 1.0f)
    {
        this.clearColor = clearColor;
        this.clearDepth = clearDepth;
        this.clearColorValue = clearColorValue;
        this.clearDepthValue = clearDepthValue;
        ReconfigureCommandBuffer();
    }

    #endregion Editor facing API




    /// <summary>
    /// Name given to the command buffer, as shown in Unity's frame debugger.
    /// </summary>
    private static string commandBuferName = "ClearRenderTarget";

    void OnEnable()
    {
        ReconfigureCommandBuffer();
    }

    void OnDisable()
    {
        // Uses the same path as OnEnable: the buffer is detached, and re-attached only if enabled
        // still reads true.
        ReconfigureCommandBuffer();
    }


    void ReconfigureCommandBuffer()
    {
        // Register cam component if needed.
        cameraComponent = cameraComponent ?? GetComponent<Camera>();

        // Remove registered buffers.
        if (commandBuffer != null)
        {
            // Removing from both events detaches a buffer added under either rendering path, so a
            // change of path between calls leaves no stale copy.
            cameraComponent.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, commandBuffer);
            cameraComponent.RemoveCommandBuffer(CameraEvent.BeforeGBuffer, commandBuffer);
        }

        // Disabled? We are done here.
        if (!enabled)
            return;

        // Nothing to do? Done.
        if (!clearDepth && !clearColor)
            return;

        // Build command buffer.
        commandBuffer = commandBuffer ?? new CommandBuffer();
        // The same buffer object is reused; clearing it replaces the old clear command instead of
        // adding a second one.
        commandBuffer.Clear();
        commandBuffer.name = commandBuferName;
        commandBuffer.ClearRenderTarget(clearDepth, clearColor, clearColorValue, clearDepthValue);

        // Add to the camera.
        if (cameraComponent.actualRenderingPath == RenderingPath.Forward)
        {
            // In forward rendering, the clear runs before opaque geometry is drawn.
            cameraComponent.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, commandBuffer);
        }
        else
        {
            // Any other path, such as deferred, clears before the G-buffer pass.
            cameraComponent.AddCommandBuffer(CameraEvent.BeforeGBuffer, commandBuffer);
        }
    }
}
