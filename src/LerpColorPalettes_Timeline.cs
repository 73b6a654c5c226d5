/*
 * Blends two color palettes by a 0–1 value and applies the result to the PostProcessing component.
 * Update copies serializedTime into SampleTime each frame, and SampleTime raises OnValueChanged
 * only when the value differs. ValueChanged then lerps every palette color into one runtime
 * palette object and hands it to PostProcessing. Nothing is applied until Initialise has run, a
 * few frames after Start.
 */
using UnityEngine;

public class LerpColorPalettes_Timeline : MonoBehaviour
{
    public ColorPaletteScriptableObject palette1;
    public ColorPaletteScriptableObject palette2;


    private PostProcessing _postProcessingComponent;
    public ColorPaletteScriptableObject temp;

    public delegate void ValueChangedDelegate(float newVal);

    public event ValueChangedDelegate OnValueChanged;


    float _time;

    /// <summary>
    /// Because the event fires only on an actual change, an unchanged serializedTime does no work
    /// per frame.
    /// </summary>
    private float SampleTime
    {
        get => _time;
        set
        {
            if (_time == value) return;
            _time = value;
            OnValueChanged?.Invoke(_time);
        }
    }

    [Range(0f, 1f)] public float serializedTime;

    private bool _initialized;

    private void Awake()
    {
        OnValueChanged += ValueChanged;
    }

    private void Start()
    {
        // The delay is five times the last frame's duration, in seconds.
        Invoke(nameof(Initialise), Time.deltaTime * 5);
    }

    private void Update()
    {
        SampleTime = serializedTime;
    }

    /// <summary>
    /// Sets both values, so the next Update finds the same serializedTime and does not overwrite
    /// the change.
    /// </summary>
    public void SetSerializedTime(float time)
    {
        serializedTime = time;
        SampleTime = time;
    }

    private void Initialise()
    {
        _postProcessingComponent = FindObjectOfType<PostProcessing>();
        temp = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        temp.name = "runtime temp";
        _postProcessingComponent.SetColorPalette(temp);
        _initialized = true;
        // Applies the current blend at once, since a value set before initialisation raised its
        // change event while it was still dropped.
        ValueChanged(SampleTime);
    }

    private void ValueChanged(float newValue)
    {
        if (!_initialized) return;
        // Out-of-range values are clamped, so 1.4 gives palette2's colors and -0.2 gives
        // palette1's.
        newValue = Mathf.Clamp01(newValue);
        temp = PaletteLerp(palette1, palette2, Mathf.Clamp01(newValue));
        _postProcessingComponent.SetColorPalette(temp);
    }

    private ColorPaletteScriptableObject PaletteLerp(ColorPaletteScriptableObject a, ColorPaletteScriptableObject b,
        float t)
    {
        // Writes into the existing temp palette instead of allocating, so PostProcessing keeps
        // receiving the same object with updated colors.
        var result = temp;

        result.CyanColor = Color.Lerp(a.CyanColor, b.CyanColor, t);
        result.MagentaColor = Color.Lerp(a.MagentaColor, b.MagentaColor, t);
        result.YellowColor = Color.Lerp(a.YellowColor, b.YellowColor, t);
        result.BackgroundColor = Color.Lerp(a.BackgroundColor, b.BackgroundColor, t);
        result.FrameColor = Color.Lerp(a.FrameColor, b.FrameColor, t);
        result.CharacterBody = Color.Lerp(a.CharacterBody, b.CharacterBody, t);
        result.PaperColor = Color.Lerp(a.PaperColor, b.PaperColor, t);
        result.CharacterFace = Color.Lerp(a.CharacterFace, b.CharacterFace, t);
        result.EndOfLevelTrigger = Color.Lerp(a.EndOfLevelTrigger, b.EndOfLevelTrigger, t);
        result.GridVisualisationColor = Color.Lerp(a.GridVisualisationColor, b.GridVisualisationColor, t);
        result.SelectedTilesColor = Color.Lerp(a.SelectedTilesColor, b.SelectedTilesColor, t);
        result.ObstacleSideColor = Color.Lerp(a.ObstacleSideColor, b.ObstacleSideColor, t);
        result.ObstacleTopColor = Color.Lerp(a.ObstacleTopColor, b.ObstacleTopColor, t);
        result.TextAndUiColor = Color.Lerp(a.TextAndUiColor, b.TextAndUiColor, t);

        return result;
    }
}
