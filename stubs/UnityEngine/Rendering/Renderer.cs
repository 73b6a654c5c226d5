// Stand-in for the Unity engine's renderers (UnityEngine.Renderer, MeshRenderer, SpriteRenderer,
// LineRenderer), written for this project from its callers in src/.
// Nothing is drawn: materials, sprites, colours and line points are stored so they read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        /// <summary>Materials this renderer copied for itself on a read of material(s).</summary>
        private readonly HashSet<Material> _instances = new HashSet<Material>();
        internal int lastVisibleFrame = int.MinValue;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>True while a camera drew it this frame or the last one.</summary>
        public bool isVisible
            => _enabled && gameObject != null && gameObject.activeInHierarchy && lastVisibleFrame >= Time.frameCount - 1;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        /// <summary>The first material, copied for this renderer on the first read (as Unity instances it).</summary>
        public Material material
        {
            get => InstanceAt(0);
            set => sharedMaterial = value;
        }

        /// <summary>All materials, each copied for this renderer on the first read; the array itself is a copy.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++) InstanceAt(i);
                return (Material[])_materials.Clone();
            }
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        private Material InstanceAt(int index)
        {
            if (index >= _materials.Length) return null;
            Material shared = _materials[index];
            if (shared == null || _instances.Contains(shared)) return shared;
            Material instance = shared.MakeInstance();
            _instances.Add(instance);
            _materials[index] = instance;
            return instance;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        private static Material _defaultMaterial;

        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _flipX;
        [SerializeField] private Vector2 _size = Vector2.one;

        public SpriteRenderer()
        {
            if (_defaultMaterial == null) _defaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = _defaultMaterial;
        }

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool flipX
        {
            get => _flipX;
            set => _flipX = value;
        }

        /// <summary>The drawn size in sliced or tiled draw mode.</summary>
        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[0];
        [SerializeField] private float _widthMultiplier = 1f;
        [SerializeField] private Gradient _colorGradient;
        [SerializeField] private bool _loop;

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var resized = new Vector3[System.Math.Max(0, value)];
                System.Array.Copy(_positions, resized, System.Math.Min(_positions.Length, resized.Length));
                _positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public Vector3 GetPosition(int index) => _positions[index];

        /// <summary>Sets the first positions (as many as positionCount and the array allow); returns nothing.</summary>
        public void SetPositions(Vector3[] positions)
        {
            int count = System.Math.Min(positions.Length, _positions.Length);
            System.Array.Copy(positions, _positions, count);
        }

        public float widthMultiplier
        {
            get => _widthMultiplier;
            set => _widthMultiplier = value;
        }

        public Gradient colorGradient
        {
            get => _colorGradient;
            set => _colorGradient = value;
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }
    }
}
