/*
 * Renders this GameObject's Camera into a screen-sized RenderTexture and shows it on a panel
 * through a copied material, on either a Renderer or a UI Image. Awake creates the texture, points
 * the camera at it and disables the camera, then schedules InitializeMaterial 0.2 seconds later.
 * That call copies the panel's material, fills in two palette colors and the texture, and puts the
 * copy back on the panel. Both the texture and the material copy belong to this component and are
 * destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreatePanelRenderTexture : MonoBehaviour
{
    private static readonly int BackgroundColorHash = Shader.PropertyToID("_BackgroundColor");
    private static readonly int CameraClearColorHash = Shader.PropertyToID("_CameraClearColor");
    private static readonly int RenderTextureHash = Shader.PropertyToID("_RenderTexture");

    /// <summary>The renderer component where to blit the RenderTexture</summary>
    public Renderer panelRenderer;

    public bool useImageAsRenderer;

    public Image imagePanelRenderer;

    private Material _materialInstance;


    private RenderTexture _renderTexture;

    private void Awake()
    {
        // Only the target selected by useImageAsRenderer must be assigned. If it is missing,
        // nothing is created and InitializeMaterial is never scheduled.
        if ((!useImageAsRenderer && panelRenderer == null) || (useImageAsRenderer && imagePanelRenderer == null))
        {
            Debug.LogError("Please assign the Panel object's Renderer.", gameObject);
            return;
        }

        var cam = GetComponent<Camera>();

        // The size is fixed at the screen size when Awake runs, with a 24-bit depth buffer.
        _renderTexture = new RenderTexture(Screen.width, Screen.height, 24,
            RenderTextureFormat.ARGB32,
            RenderTextureReadWrite.Default);
        cam.targetTexture = _renderTexture;

        cam.enabled = false;
        Invoke(nameof(InitializeMaterial), 0.2f);
    }

    private void InitializeMaterial()
    {
        // PostProcessing.Instance must exist by the time this delayed call runs, because its
        // palette supplies both colors.
        _postProcessing = PostProcessing.Instance;

        // clones the $"panelRenderer.sharedMaterial" to $"_materialInstance"
        if (useImageAsRenderer)
        {
            _materialInstance = Instantiate(imagePanelRenderer.material);
            _materialInstance.name = "instance of " + imagePanelRenderer.material.name;
        }
        else
        {
            _materialInstance = Instantiate(panelRenderer.sharedMaterial);
            _materialInstance.name = "instance of " + panelRenderer.sharedMaterial.name;
        }

        _materialInstance.SetColor(BackgroundColorHash, _postProcessing.colorPalette.BackgroundColor);
        _materialInstance.SetColor(CameraClearColorHash, _postProcessing.colorPalette.FrameColor);
        _materialInstance.SetTexture(RenderTextureHash, _renderTexture);

        if (useImageAsRenderer)
        {
            imagePanelRenderer.material = _materialInstance;
        }
        else
        {
            panelRenderer.sharedMaterial = _materialInstance;
        }
    }

    private PostProcessing _postProcessing;

    private void OnDestroy()
    {
        Destroy(_renderTexture);
        Destroy(_materialInstance);
    }
}
