/*
 * At Awake, sets the CanvasScaler to match height on screens wider than its reference resolution,
 * and width otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCanvasScalerMatchWidthHeightParam : MonoBehaviour
{
    public CanvasScaler canvasScaler;

    private void Awake()
    {
        UpdateCanvasScaler();
    }

    void UpdateCanvasScaler()
    {
        float deviceAspectRatio = (float)Screen.width / (float)Screen.height;
        float canvasScalerReferenceResAspectRatio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;

        // Example: a 1080×1920 reference on a 1440×2560 screen gives equal ratios, so 0 (width).
        canvasScaler.matchWidthOrHeight = deviceAspectRatio > canvasScalerReferenceResAspectRatio ? 1 : 0;
    }
}
