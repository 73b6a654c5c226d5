// Stand-in for smaller parts of the Unity engine (UnityEngine.Light, TextAsset, Resources, Cursor,
// LayerMask), written for this project from their callers in src/.
// Lights only store their values; UnloadUnusedAssets frees nothing and completes at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] private float _intensity = 1f;
        [SerializeField] private float _range = 10f;

        public float intensity
        {
            get => _intensity;
            set => _intensity = value;
        }

        public float range
        {
            get => _range;
            set => _range = value;
        }
    }

    public class TextAsset : Object
    {
        [SerializeField] private string _text = "";

        public TextAsset() { }

        public TextAsset(string text)
        {
            _text = text ?? "";
        }

        public string text => _text;
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        static Cursor()
        {
            Host.ResetHooks += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
        };

        /// <summary>The layer of that name, or -1 if there is none.</summary>
        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;

        /// <summary>For the host: names a project layer (8 to 31), as the project's tag manager does.</summary>
        public static void DefineLayer(int layer, string layerName) => Layers[layerName] = layer;
    }
}
