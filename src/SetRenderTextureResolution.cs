/*
 * At Start, makes this object's camera render into a new screen-sized texture with a 24-bit depth
 * buffer. If a material is assigned, it also gives that material the texture and the palette's
 * background color.
 */
using UnityEngine;

public class SetRenderTextureResolution : MonoBehaviour
{
    public Material materialToUpdateRenderTextureOf;
    const string colorToUpdateString = "_BackgroundColor";
    const string shaderTextureName = "_RenderTex";
    const string renderTexName = "Reflection Render Texture";
    
    private void Start()
    {
        Camera cam = GetComponent<Camera>();
        var renderTex = new RenderTexture(Screen.width, Screen.height, 24);
        renderTex.name = renderTexName;
        cam.targetTexture = renderTex;
        
        if(materialToUpdateRenderTextureOf != null)
        {
            materialToUpdateRenderTextureOf.SetTexture(shaderTextureName, renderTex);
            materialToUpdateRenderTextureOf.SetColor(colorToUpdateString, FindObjectOfType<PostProcessing>().colorPalette.BackgroundColor);
        }
    }
}
