// Stand-in for the Unity engine's UnityEngine.Mesh, MeshFilter and CombineInstance (and
// UnityEngine.Rendering.IndexFormat), written for this project from its callers in src/.
// A mesh keeps its vertices, submesh triangles, normals and bounds; nothing uploads or draws it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        /// <summary>A hint for the GPU upload only.</summary>
        public void MarkDynamic() { }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (_normals.Length != _vertices.Length) _normals = new Vector3[0];
            }
        }

        public Vector3[] normals => (Vector3[])_normals.Clone();

        /// <summary>
        /// The triangles of every submesh, one after another. Setting it leaves one submesh and
        /// recalculates the bounds; bad indices are refused with an error, as Unity does.
        /// </summary>
        public int[] triangles
        {
            get => _subMeshes.SelectMany(t => t).ToArray();
            set
            {
                int[] indices = value == null ? new int[0] : (int[])value.Clone();
                if (indices.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                if (indices.Any(i => i < 0 || i >= _vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                _subMeshes = new List<int[]> { indices };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
                if (value >= 0 && _subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            for (int i = 0; i < _subMeshes.Count; i++) _subMeshes[i] = new int[0];
            _bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = default;
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            _bounds = b;
        }

        /// <summary>Normals from the triangles: each vertex gets the normalised sum of its faces' normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            foreach (int[] tris in _subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                    sums[tris[i]] += n;
                    sums[tris[i + 1]] += n;
                    sums[tris[i + 2]] += n;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            _normals = sums;
        }

        /// <summary>
        /// Replaces this mesh with the given meshes: one submesh per instance unless merged, their
        /// vertices moved by each instance's matrix when useMatrices is set.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var vertices = new List<Vector3>();
            var subMeshes = new List<int[]>();
            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null) continue;
                int offset = vertices.Count;
                foreach (Vector3 v in source._vertices)
                    vertices.Add(useMatrices ? instance.transform.MultiplyPoint3x4(v) : v);
                int[] tris = instance.subMeshIndex < source._subMeshes.Count ? source._subMeshes[instance.subMeshIndex] : new int[0];
                subMeshes.Add(tris.Select(i => i + offset).ToArray());
            }
            _vertices = vertices.ToArray();
            _normals = new Vector3[0];
            _subMeshes = mergeSubMeshes ? new List<int[]> { subMeshes.SelectMany(t => t).ToArray() } : subMeshes;
            if (_subMeshes.Count == 0) _subMeshes.Add(new int[0]);
            RecalculateBounds();
        }

        internal override Object CloneAsset()
        {
            var copy = new Mesh
            {
                _vertices = (Vector3[])_vertices.Clone(),
                _normals = (Vector3[])_normals.Clone(),
                _subMeshes = _subMeshes.Select(t => (int[])t.Clone()).ToList(),
                _bounds = _bounds,
                indexFormat = indexFormat,
                name = name + "(Clone)"
            };
            return copy;
        }

        internal Mesh MakeInstance()
        {
            var copy = (Mesh)CloneAsset();
            copy.name = name + " Instance";
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;
        private Mesh _instance;

        public Mesh sharedMesh
        {
            get => _mesh;
            set => _mesh = value;
        }

        /// <summary>The mesh, copied for this filter on the first read (a new empty one if there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) _mesh = _instance = new Mesh();
                else if (!ReferenceEquals(_mesh, _instance)) _mesh = _instance = _mesh.MakeInstance();
                return _mesh;
            }
            set
            {
                _mesh = value;
                _instance = value;
            }
        }
    }
}
