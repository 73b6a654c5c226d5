using UnityEngine;

/// <summary>
/// Sits on the main camera and holds the live palette colours. A new palette is blended in over
/// blendSpeedInSeconds, or at once when that is 0.
/// </summary>
public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;

    public enum ColorChannel
    {
        Paper,
        Cyan,
        Magenta,
        Yellow,
        CharacterBody,
        CharacterFace,
        EndOfLevelTrigger,
        GridVisualisation,
        SelectedTiles,
        Background,
        Frame,
        ObstacleTop,
        ObstacleSide,
        TextAndUi
    }

    private const int ChannelCount = (int) ColorChannel.TextAndUi + 1;

    public ColorPaletteScriptableObject colorPalette;
    public float blendSpeedInSeconds = 1f;

    private readonly Color[] _liveColors = new Color[ChannelCount];
    private readonly Color[] _blendStartColors = new Color[ChannelCount];
    private float _blendTime;
    private bool _isBlending;

    private void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("There are multiple instances of PostProcessing, this is not supported!");
            return;
        }

        Instance = this;

        // The palette set in the Inspector shows at once.
        if (colorPalette != null)
        {
            CopyPaletteTo(colorPalette, _liveColors);
        }
    }

    private void Update()
    {
        if (!_isBlending || colorPalette == null) return;

        _blendTime += Time.deltaTime;
        float t = blendSpeedInSeconds > 0f ? Mathf.Clamp01(_blendTime / blendSpeedInSeconds) : 1f;

        // The target is read every frame, so a palette changed in place during the blend is
        // followed.
        for (int i = 0; i < ChannelCount; i++)
        {
            _liveColors[i] = Color.Lerp(_blendStartColors[i], GetPaletteColor(colorPalette, (ColorChannel) i), t);
        }

        if (t >= 1f) _isBlending = false;
    }

    public void SetBlendSpeed(float seconds)
    {
        blendSpeedInSeconds = seconds;
    }

    /// <summary>
    /// Not skipped when the same palette is passed again, since callers change it in place. The
    /// blend then restarts from the current live colours.
    /// </summary>
    public void SetColorPalette(ColorPaletteScriptableObject newColorPalette)
    {
        if (newColorPalette == null) return;

        colorPalette = newColorPalette;

        if (blendSpeedInSeconds <= 0f)
        {
            CopyPaletteTo(colorPalette, _liveColors);
            _isBlending = false;
            return;
        }

        _liveColors.CopyTo(_blendStartColors, 0);
        _blendTime = 0f;
        _isBlending = true;
    }

    /// <summary>
    /// The live colour of the channel, partway through a blend if one is running.
    /// </summary>
    public static Color GetColorChannel(ColorChannel channel)
    {
        return Instance._liveColors[(int) channel];
    }

    private static void CopyPaletteTo(ColorPaletteScriptableObject palette, Color[] colors)
    {
        for (int i = 0; i < ChannelCount; i++)
        {
            colors[i] = GetPaletteColor(palette, (ColorChannel) i);
        }
    }

    private static Color GetPaletteColor(ColorPaletteScriptableObject palette, ColorChannel channel)
    {
        return channel switch
        {
            ColorChannel.Paper => palette.PaperColor,
            ColorChannel.Cyan => palette.CyanColor,
            ColorChannel.Magenta => palette.MagentaColor,
            ColorChannel.Yellow => palette.YellowColor,
            ColorChannel.CharacterBody => palette.CharacterBody,
            ColorChannel.CharacterFace => palette.CharacterFace,
            ColorChannel.EndOfLevelTrigger => palette.EndOfLevelTrigger,
            ColorChannel.GridVisualisation => palette.GridVisualisationColor,
            ColorChannel.SelectedTiles => palette.SelectedTilesColor,
            ColorChannel.Background => palette.BackgroundColor,
            ColorChannel.Frame => palette.FrameColor,
            ColorChannel.ObstacleTop => palette.ObstacleTopColor,
            ColorChannel.ObstacleSide => palette.ObstacleSideColor,
            ColorChannel.TextAndUi => palette.TextAndUiColor,
            _ => Color.white
        };
    }
}

public static class PostProcessingExtensions
{
    public static Color GetColorChannel(this PostProcessing.ColorChannel channel)
    {
        return PostProcessing.GetColorChannel(channel);
    }
}
