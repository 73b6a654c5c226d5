// Stand-in for the Unity engine's UnityEngine.Material and Shader, written for this project from its
// callers in src/. No shader runs: material properties and global shader properties are stored by
// property ID so they read back, and SetPass calls are counted.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, float> GlobalFloats = new Dictionary<int, float>();
        private static readonly Dictionary<int, Vector4> GlobalVectors = new Dictionary<int, Vector4>();
        private static readonly Dictionary<int, Texture> GlobalTextures = new Dictionary<int, Texture>();
        private static readonly Dictionary<int, Vector4[]> GlobalVectorArrays = new Dictionary<int, Vector4[]>();

        static Shader()
        {
            Host.ResetHooks += () =>
            {
                GlobalFloats.Clear();
                GlobalVectors.Clear();
                GlobalTextures.Clear();
                GlobalVectorArrays.Clear();
            };
        }

        private Shader() { }

        /// <summary>The shader of that name (every name is found here; the same object each time).</summary>
        public static Shader Find(string name)
        {
            // Unity gives null for a shader name it cannot find; here an unknown name makes a new
            // Shader, so a caller's null check never takes its branch.
            if (!Found.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader { name = name };
                Found[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable ID per property name.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = Ids.Count + 1;
                    Ids[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => GlobalFloats[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => GlobalFloats.TryGetValue(nameID, out float v) ? v : 0f;

        public static void SetGlobalInt(string name, int value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => SetGlobalFloat(nameID, value);
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
        public static int GetGlobalInt(int nameID) => (int)GetGlobalFloat(nameID);

        public static void SetGlobalColor(string name, Color value) => GlobalVectors[PropertyToID(name)] = value;

        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => GlobalTextures[nameID] = value;
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => GlobalTextures.TryGetValue(nameID, out Texture t) ? t : null;

        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);

        /// <summary>
        /// As in Unity, the first upload fixes the array's length: a longer array later is cut to
        /// it, a shorter one overwrites only its own entries.
        /// </summary>
        public static void SetGlobalVectorArray(int nameID, Vector4[] values)
        {
            if (!GlobalVectorArrays.TryGetValue(nameID, out Vector4[] stored))
            {
                GlobalVectorArrays[nameID] = (Vector4[])values.Clone();
                return;
            }
            Array.Copy(values, stored, Math.Min(values.Length, stored.Length));
        }

        public static Vector4[] GetGlobalVectorArray(string name) => GetGlobalVectorArray(PropertyToID(name));

        public static Vector4[] GetGlobalVectorArray(int nameID)
            => GlobalVectorArrays.TryGetValue(nameID, out Vector4[] v) ? (Vector4[])v.Clone() : null;
    }

    public class Material : Object
    {
        private Shader _shader;
        private Dictionary<int, float> _floats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private int _renderQueue = -1;

        private Material() { }

        public Material(Shader shader)
        {
            _shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            source.CopyTo(this);
            name = source.name;
        }

        public Shader shader
        {
            get => _shader;
            set => _shader = value;
        }

        /// <summary>The queue the material draws in (-1: the shader's own).</summary>
        public int renderQueue
        {
            // This reads -1 until the queue is set; Unity's getter reports the shader's own queue
            // in that case.
            get => _renderQueue;
            set => _renderQueue = value;
        }

        /// <summary>How many times SetPass was called on this material.</summary>
        public int setPassCalls { get; private set; }

        public bool SetPass(int pass)
        {
            // Unity's SetPass activates the pass for the next immediate draw and can give false
            // when the pass cannot be used; here nothing is activated and the result is always
            // true.
            setPassCalls++;
            return true;
        }

        /// <summary>True once the property holds a value (the stand-in knows no shader's property list).</summary>
        public bool HasProperty(int nameID) => _floats.ContainsKey(nameID) || _vectors.ContainsKey(nameID) || _textures.ContainsKey(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out float v) ? v : 0f;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _vectors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => _vectors.TryGetValue(nameID, out Vector4 v) ? (Color)v : default;

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => _vectors.TryGetValue(nameID, out Vector4 v) ? v : default;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out Texture t) ? t : null;

        private void CopyTo(Material target)
        {
            target._shader = _shader;
            target._floats = new Dictionary<int, float>(_floats);
            target._vectors = new Dictionary<int, Vector4>(_vectors);
            target._textures = new Dictionary<int, Texture>(_textures);
            target._renderQueue = _renderQueue;
            target.hideFlags = hideFlags;
        }

        /// <summary>Instantiate(material): a real copy.</summary>
        internal override Object CloneAsset()
        {
            var copy = new Material();
            CopyTo(copy);
            copy.name = name + "(Clone)";
            return copy;
        }

        /// <summary>The copy a renderer makes for itself when its material is read.</summary>
        internal Material MakeInstance()
        {
            var copy = new Material();
            CopyTo(copy);
            copy.name = name + " (Instance)";
            return copy;
        }
    }
}
