/*
 * Whenever this component is validated in the editor, it passes the assigned palette to the first
 * PostProcessing found, and does nothing if either is missing.
 */
using SubjectNerd.Utilities;
using UnityEngine;

public class ColorPaletteSetter : MonoBehaviour
{
    [EditScriptable]
    public ColorPaletteScriptableObject colorPalette;

    private void OnValidate()
    {
        if (colorPalette == null)
        {
            return;
        }

        var postProcessing = FindObjectOfType<PostProcessing>();

        if (postProcessing == null)
        {
            return;
        }

        postProcessing.SetColorPalette(colorPalette);
    }
}
