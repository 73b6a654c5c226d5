/*
 * Publishes shadow settings as global shader values and blurs the rendered image in two passes.
 * OnEnable schedules SetCameraSize 0.125 seconds later. That call turns on UseShadows, binds the
 * camera's target texture as ShadowTexture and sizes the camera to the grid. OnRenderImage then
 * pushes color, intensity and blur settings each frame before blitting.
 */
using System;
using UnityEngine;

public class GenerateShadowTexture : MonoBehaviour
{
    public enum ShadowBlurQuality
    {
        Low,
        Medium,
        High
    }
    
    public Camera camera;

    [Space]
    public ShadowBlurQuality shadowBlurQuality;
    [Space]
    [Range(0,1)]  public float shadowIntensity;
    [Range(0,0.5f)]  public float shadowBlurSize = 0.012f;
    [Range(0,0.3f)]  public float shadowBlurStandardDeviation = 0.02f;
    [ColorUsage(false, false)] public Color shadowColor = Color.red;

    [Space]
    public Material blurBlit;

    private void OnEnable()
    {
        Invoke(nameof(SetCameraSize), 0.125f);
    }

    private void SetCameraSize()
    {
        Shader.SetGlobalInt("UseShadows", 1);
        Shader.SetGlobalTexture("ShadowTexture", camera.targetTexture);
        // orthographicSize is half the view height, so half the grid width makes the view span the
        // grid. For example, gridSize.x 20 gives 10, and without a TileManager the size is 7.5.
        camera.orthographicSize = (TileManager.Instance == null ? 15 : TileManager.Instance.gridSize.x) / 2f;
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Shader.SetGlobalColor("ShadowColor", shadowColor);
        Shader.SetGlobalFloat("ShadowIntensity", shadowIntensity);
        blurBlit.SetFloat("_BlurSize", shadowBlurSize);
        blurBlit.SetFloat("_StandardDeviation", shadowBlurStandardDeviation);
        // The sample counts are 10, 30 and 100 for Low, Medium and High.
        switch (shadowBlurQuality)
        {
            case ShadowBlurQuality.Low:
                blurBlit.SetFloat("_Samples", 10);
                break;
            case ShadowBlurQuality.Medium:
                blurBlit.SetFloat("_Samples", 30);
                break;
            case ShadowBlurQuality.High:
                blurBlit.SetFloat("_Samples", 100);
                break;
        }
        // temp takes the target texture's descriptor rather than src's. Pass 0 writes into it,
        // pass 1 writes the result to dest, and temp goes back to the pool in the same frame.
        var temp = RenderTexture.GetTemporary(camera.targetTexture.descriptor);
        Graphics.Blit(src, temp, blurBlit, 0);
        Graphics.Blit(temp, dest, blurBlit, 1);
        RenderTexture.ReleaseTemporary(temp);
    }

    /// <summary>
    /// Only the flag is cleared (and a pending setup cancelled); ShadowTexture stays bound.
    /// </summary>
    private void OnDisable()
    {
        CancelInvoke(nameof(SetCameraSize));
        Shader.SetGlobalInt("UseShadows", 0);
    }
}
