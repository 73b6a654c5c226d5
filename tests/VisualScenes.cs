using System;
using TMPro;
using UnityEngine;

/// <summary>Scene pieces the palette, camera, board-visual and sound tests add to a level scene.</summary>
public static class VisualScenes
{
    // Rows from the top: a border of grid limits around a 4x4 board with the player and one bespoke immovable tile.
    public static readonly string Board = EngineTest.Map("2,2,2,2,2,2", "2,1,1,1,1,2", "2,1,3,1,1,2", "2,1,1,1,32,2", "2,1,1,1,1,2", "2,2,2,2,2,2");

    public static ColorPaletteScriptableObject Palette(Color background, Color frame)
    {
        var palette = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        palette.BackgroundColor = background;
        palette.FrameColor = frame;
        return palette;
    }

    /// <summary>A PostProcessing on the scene's main camera with the palette set in the inspector.</summary>
    public static PostProcessing AddPostProcessing(LevelScene scene, ColorPaletteScriptableObject palette, float blendSeconds = 1f)
    {
        var postProcessing = scene.Camera.gameObject.AddComponent<PostProcessing>();
        postProcessing.colorPalette = palette;
        postProcessing.blendSpeedInSeconds = blendSeconds;
        return postProcessing;
    }

    /// <summary>An inactive object with a component; set its fields, then SetActive(true) (inspector wiring before Awake).</summary>
    public static T Inactive<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static T Live<T>(T component, Action<T> setup = null) where T : Component
    {
        setup?.Invoke(component);
        component.gameObject.SetActive(true);
        return component;
    }

    public static MeshRenderer RendererWithMaterial(string name, string shader)
    {
        var renderer = new GameObject(name).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find(shader));
        return renderer;
    }

    public static Camera TextureCamera(string name, int size = 64)
    {
        var camera = new GameObject(name).AddComponent<Camera>();
        camera.orthographic = true;
        camera.targetTexture = new RenderTexture(size, size, 0);
        return camera;
    }

    public static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();
}
