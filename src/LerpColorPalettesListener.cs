/*
 * Blends the post-processing colour palette between two palettes according to the listener value.
 * After a delayed setup it creates a runtime palette object and hands it to the PostProcessing
 * component. On each accepted value change it overwrites that object's colours with a lerp from
 * palette1 to palette2 and passes it in again.
 */
using UnityEngine;

public class LerpColorPalettesListener : Listener
{
    public ColorPaletteScriptableObject palette1;
    public ColorPaletteScriptableObject palette2;
    public ColorPaletteScriptableObject temp;
    
    [Range(1,3)]
    public float valueMultiplier = 1f;

    public bool onlyRegisterIncrease;

    PostProcessing _postProcessingComponent;
    float _prevValue;

    bool _initialized;

    protected override void Init()
    {
        base.Init();
        
        // Setup runs 0.4 s after Init, which itself runs 0.1 s after enabling. Value changes
        // arriving before setup finishes are dropped.
        Invoke("InitializeColorLerp",0.4f);

    }

    void InitializeColorLerp()
    {
        _postProcessingComponent = FindObjectOfType<PostProcessing>();

        // A fresh runtime instance replaces whatever temp held, so later blends write only into
        // this object.
        temp = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        temp.name = "runtime temp";
        _postProcessingComponent.SetColorPalette(temp);
        
        _initialized = true;
        // Applies the blend at 0, which is palette1.
        ValueChanged(0); 
    }
    public override void ValueChanged(float newValue)
    {
        // Calls before setup are ignored. With onlyRegisterIncrease set, a value below the last
        // accepted one is also ignored. The stored value is the raw one, before the multiplier is
        // applied.
        if (!_initialized || (onlyRegisterIncrease && newValue < _prevValue))
            return;
        
        _prevValue = newValue;
        
        // Example with multiplier 2: a value of 0.4 gives t = 0.8, while 0.6 gives 1.2, which is
        // clamped to 1, so palette2 is reached early.
        newValue *= valueMultiplier;
        newValue = Mathf.Clamp01(newValue);
        
        temp = PaletteLerp(palette1, palette2, Mathf.Clamp01(newValue));

        _postProcessingComponent.SetColorPalette(temp);
    }
    
    /// <summary>
    /// Writes into temp and returns it, so the return value and the field are the same object. A t
    /// of 0 gives a, and a t of 1 gives b.
    /// </summary>
    ColorPaletteScriptableObject PaletteLerp(ColorPaletteScriptableObject a, ColorPaletteScriptableObject b, float t)
    {
        temp.CyanColor = Color.Lerp(a.CyanColor, b.CyanColor, t);
        temp.MagentaColor = Color.Lerp(a.MagentaColor, b.MagentaColor, t);
        temp.YellowColor = Color.Lerp(a.YellowColor, b.YellowColor, t);
        temp.BackgroundColor = Color.Lerp(a.BackgroundColor, b.BackgroundColor, t);
        temp.FrameColor = Color.Lerp(a.FrameColor, b.FrameColor, t);
        temp.PaperColor = Color.Lerp(a.PaperColor, b.PaperColor, t);
        temp.CharacterBody = Color.Lerp(a.CharacterBody, b.CharacterBody, t);
        temp.CharacterFace = Color.Lerp(a.CharacterFace, b.CharacterFace, t);
        temp.EndOfLevelTrigger = Color.Lerp(a.EndOfLevelTrigger, b.EndOfLevelTrigger, t);
        temp.GridVisualisationColor = Color.Lerp(a.GridVisualisationColor, b.GridVisualisationColor, t);
        return temp;
    }
    
}
