/*
 * Keeps one color target in step with a channel of the PostProcessing palette, reading the channel
 * again on every pass. colorToUpdate picks the target: a renderer material's shader color or a
 * LineRenderer gradient, a UI Image's tint and/or shader color, an Outline or Shadow effect color,
 * or a TextMeshPro text color. OnEnable decides which callback does the work. Material and
 * LineRendererGradient run from OnWillRenderObject and all other targets from Update. Both skip
 * while PostProcessing.Instance is null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetColorToMatchChannel : MonoBehaviour
{
    public PostProcessing.ColorChannel colorPaletteChannelToRetrieve;
    public ColorToUpdate colorToUpdate;
    public enum ColorToUpdate
    {
        Material,
        ImageComponent,
        OutlineComponent,
        ShadowComponent,
        LineRendererGradient,
        TextComponent
    }

    public bool updateSharedMaterial;
    public int materialIndex;
    public string shaderParameterToUpdate = "_Tint";
    public Renderer rendererComponent;
    public Image imageComponent;
    public bool updateImageTint = true;
    public bool updateShaderParameter;
    public Outline outlineComponent;
    public Shadow shadowComponent;
    public TMP_Text textComponent;
    public bool modifyLineRendererGradient;

    private Material _materialToUpdate;
    private Gradient _gradientToUpdate;
    private bool updateInWillRenderObjectLoop;

    private void OnEnable()
    {
        // Checked only here, so changing colorToUpdate while enabled keeps the old callback until
        // the component is enabled again.
        updateInWillRenderObjectLoop = colorToUpdate is ColorToUpdate.Material or ColorToUpdate.LineRendererGradient;
    }

    /// <summary>
    /// Unity calls this once for each camera that renders this object while it is visible, so
    /// Material and LineRendererGradient targets only change when they are drawn.
    /// </summary>
    private void OnWillRenderObject()
    {
        if (!updateInWillRenderObjectLoop || PostProcessing.Instance == null) return;
        // The local shadows the colorToUpdate field, so the switch reaches the field through this.
        Color colorToUpdate = PostProcessing.GetColorChannel(colorPaletteChannelToRetrieve);
        switch (this.colorToUpdate)
        {
            case ColorToUpdate.Material:
                UpdateMaterial(colorToUpdate);
                break;
            case ColorToUpdate.ImageComponent:
                UpdateImageComponent(colorToUpdate);
                break;
            case ColorToUpdate.OutlineComponent:
                UpdateOutlineComponent(colorToUpdate);
                break;
            case ColorToUpdate.ShadowComponent:
                UpdateShadowComponent(colorToUpdate);
                break;
            case ColorToUpdate.LineRendererGradient:
                UpdateMaterial(colorToUpdate);
                break;
            case ColorToUpdate.TextComponent:
                UpdateTextComponent(colorToUpdate);
                break;
            default:
                return;
        }
    }

    private void Update()
    {
        if (updateInWillRenderObjectLoop || PostProcessing.Instance == null) return;
        Color colorToUpdate = PostProcessing.GetColorChannel(colorPaletteChannelToRetrieve);
        switch (this.colorToUpdate)
        {
            case ColorToUpdate.Material:
                UpdateMaterial(colorToUpdate);
                break;
            case ColorToUpdate.ImageComponent:
                UpdateImageComponent(colorToUpdate);
                break;
            case ColorToUpdate.OutlineComponent:
                UpdateOutlineComponent(colorToUpdate);
                break;
            case ColorToUpdate.ShadowComponent:
                UpdateShadowComponent(colorToUpdate);
                break;
            case ColorToUpdate.LineRendererGradient:
                UpdateMaterial(colorToUpdate);
                break;
            case ColorToUpdate.TextComponent:
                UpdateTextComponent(colorToUpdate);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// The material comes from renderer.materials on the first call and is then cached, so later
    /// changes to materialIndex or rendererComponent are not picked up. Unity's materials property
    /// returns per-renderer instances, so other objects using the same asset keep their color.
    /// </summary>
    private void UpdateMaterial(Color color)
    {
        if (rendererComponent == null) return;
        if (_materialToUpdate == null) _materialToUpdate = rendererComponent.materials[materialIndex];
        // A LineRenderer with modifyLineRendererGradient set takes the color through its gradient.
        // Every other case writes shaderParameterToUpdate on the cached material.
        if (rendererComponent is LineRenderer && modifyLineRendererGradient)
        {
            UpdateLineRendererGradient(rendererComponent as LineRenderer, color);
        }
        else
        {
            _materialToUpdate.SetColor(shaderParameterToUpdate, color);
        }
    }

    /// <summary>
    /// One color key and one alpha key, both at time 0, make the whole line that color at full
    /// opacity, whatever the palette color's own alpha. The same Gradient object is reused on each
    /// call.
    /// </summary>
    private void UpdateLineRendererGradient(LineRenderer lineRenderer, Color color)
    {
        if (_gradientToUpdate == null) _gradientToUpdate = new Gradient();
        GradientColorKey[] gradientColorKeys = new[] { new GradientColorKey(color, 0f) };
        GradientAlphaKey[] gradientAlphaKeys = new[] { new GradientAlphaKey(1f, 0f) };
        _gradientToUpdate.SetKeys(gradientColorKeys, gradientAlphaKeys);
        lineRenderer.colorGradient = _gradientToUpdate;
    }

    /// <summary>
    /// Tint and shader parameter are separate switches, so either, both or neither can apply.
    /// </summary>
    private void UpdateImageComponent(Color color)
    {
        if (imageComponent == null) return;
        if (updateImageTint)
        {
            imageComponent.color = color;
        }

        if (updateShaderParameter)
        {
            imageComponent.material.SetColor(shaderParameterToUpdate, color);
        }
    }

    private void UpdateOutlineComponent(Color newColor)
    {
        if (outlineComponent == null) return;
        outlineComponent.effectColor = newColor;
    }

    private void UpdateShadowComponent(Color newColor)
    {
        if (shadowComponent == null) return;
        shadowComponent.effectColor = newColor;
    }

    private void UpdateTextComponent(Color newColor)
    {
        if (textComponent == null) return;
        textComponent.color = newColor;
    }
}
