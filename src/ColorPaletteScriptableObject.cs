/*
 * A palette asset of fourteen named colours for paper, characters, the level trigger, backgrounds,
 * obstacles and text. Reset sets every field to the same value as its initializer, and CopyFrom
 * copies every field from another palette. A new colour field therefore has to be added to the
 * initializer, Reset and CopyFrom together.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Color Palette", 
    menuName = "The Other Side/New Color Palette", order = 0)]
public class ColorPaletteScriptableObject : ScriptableObject
{
    // ReSharper disable once InconsistentNaming
    [ColorUsage(false)]
    public Color PaperColor = Color.white;
    
    // ReSharper disable once InconsistentNaming
    [ColorUsage(false)]
    public Color CyanColor = Color.cyan;
    
    // ReSharper disable once InconsistentNaming
    [ColorUsage(false)]
    public Color MagentaColor = Color.magenta;

    // ReSharper disable once InconsistentNaming
    [ColorUsage(false)]
    public Color YellowColor = Color.yellow;

    /// <summary>
    /// ColorUsage(false) on each field hides the alpha channel in the inspector colour picker.
    /// </summary>
    [Header("Character colors")]
    
    [ColorUsage(false)]
    public Color CharacterBody = Color.cyan;
    
    [ColorUsage(false)]
    public Color CharacterFace = Color.magenta;

    [Header("End of level trigger color")]

    [ColorUsage(false)]
    public Color EndOfLevelTrigger = Color.cyan;

    /// <summary>
    /// GridVisualisationColor also loads values that were saved under LineRendererColor.
    /// </summary>
    [Header("Background colors")]
    
    [FormerlySerializedAs("LineRendererColor")]
    [ColorUsage(false)]
    public Color GridVisualisationColor = Color.magenta;
    
    [ColorUsage(false)]
    public Color SelectedTilesColor = new Color(1f, 0.5f, 1f, 1f);
    
    /// <summary>
    /// Assets that stored this value under backgroundColor still load it into BackgroundColor.
    /// </summary>
    [FormerlySerializedAs("backgroundColor")]
    [ColorUsage(false)]
    public Color BackgroundColor = new Color(1f, 0.9f, 1f, 1f);
    
    /// <summary>
    /// Values saved as cameraClearColor load into FrameColor.
    /// </summary>
    [FormerlySerializedAs("cameraClearColor")]
    [ColorUsage(false)]
    public Color FrameColor = Color.white;
    
    [Header("Obstacle mesh colors")]

    [ColorUsage(false)]
    public Color ObstacleTopColor = new Color(1f, 0.9f, 1f, 1f);

    [ColorUsage(false)] 
    public Color ObstacleSideColor = Color.magenta;
    
    [Header("Text and UI Color")]
    [ColorUsage(false)]
    public Color TextAndUiColor = Color.magenta;

    /// <summary>
    /// Unity calls Reset in the editor when the asset is reset from its inspector menu; the values
    /// match the field initializers.
    /// </summary>
    private void Reset()
    {
        PaperColor = Color.white;
        CyanColor = Color.cyan;
        MagentaColor = Color.magenta;
        YellowColor = Color.yellow;
        CharacterBody = Color.cyan;
        SelectedTilesColor = new Color(1f, 0.5f, 1f, 1f);
        BackgroundColor = new Color(1f, 0.9f, 1f, 1f);
        FrameColor = Color.white;
        CharacterFace = Color.magenta;
        EndOfLevelTrigger = Color.cyan;
        GridVisualisationColor = Color.magenta;
        ObstacleTopColor = new Color(1f, 0.9f, 1f, 1f);
        ObstacleSideColor = Color.magenta;
        TextAndUiColor = Color.magenta;
    }
    
    /// <summary>
    /// Color is a struct, so each assignment copies the value and later edits to source do not
    /// change this palette. A null source throws on the first field read.
    /// </summary>
    public void CopyFrom(ColorPaletteScriptableObject source)
    {
        PaperColor = source.PaperColor;
        CyanColor = source.CyanColor;
        MagentaColor = source.MagentaColor;
        YellowColor = source.YellowColor;
        CharacterBody = source.CharacterBody;
        SelectedTilesColor = source.SelectedTilesColor;
        BackgroundColor = source.BackgroundColor;
        FrameColor = source.FrameColor;
        CharacterFace = source.CharacterFace;
        EndOfLevelTrigger = source.EndOfLevelTrigger;
        GridVisualisationColor = source.GridVisualisationColor;
        ObstacleSideColor = source.ObstacleSideColor;
        ObstacleTopColor = source.ObstacleTopColor;
        TextAndUiColor = source.TextAndUiColor;
    }
}
