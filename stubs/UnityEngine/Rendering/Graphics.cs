// Stand-in for the Unity engine's immediate drawing APIs (UnityEngine.Graphics, GL, Gizmos, GUI,
// GUIStyle), written for this project from its callers in src/.
// Nothing is drawn: Graphics and Gizmos calls are recorded in lists a host can read; GL and GUI
// drawing calls do nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>One recorded Blit or DrawMeshNow.</summary>
        public sealed class Call
        {
            public string method;
            public Texture source;
            public RenderTexture destination;
            public Material material;
            public int pass;
            public Mesh mesh;
            public Vector3 position;
            public Quaternion rotation;
        }

        /// <summary>Every Blit and DrawMeshNow since the last Host.Reset, in order.</summary>
        public static readonly List<Call> calls = new List<Call>();

        static Graphics()
        {
            Host.ResetHooks += () => calls.Clear();
        }

        /// <summary>
        /// Unity's Blit copies source into dest on the GPU (with a -1 pass drawing every pass of
        /// the material); here only a Call is recorded and dest keeps whatever it held.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);

        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
            => calls.Add(new Call { method = nameof(Blit), source = source, destination = dest, material = mat, pass = pass });

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
            => calls.Add(new Call { method = nameof(DrawMeshNow), mesh = mesh, position = position, rotation = rotation });
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>One recorded drawing call: its points in the Gizmos matrix's space, with the colour and matrix at the time.</summary>
        public sealed class Shape
        {
            public string method;
            public Color color;
            public Matrix4x4 matrix;
            public Vector3 from;
            public Vector3 to;
            public float radius;
        }

        /// <summary>Every drawing call since the last Host.Reset, in order.</summary>
        public static readonly List<Shape> drawn = new List<Shape>();

        static Gizmos()
        {
            Host.ResetHooks += () =>
            {
                drawn.Clear();
                color = Color.white;
                matrix = Matrix4x4.identity;
            };
        }

        private static void Record(string method, Vector3 from, Vector3 to, float radius = 0f)
            => drawn.Add(new Shape { method = method, color = color, matrix = matrix, from = from, to = to, radius = radius });

        public static void DrawLine(Vector3 from, Vector3 to) => Record(nameof(DrawLine), from, to);
        public static void DrawRay(Vector3 from, Vector3 direction) => Record(nameof(DrawRay), from, from + direction);
        public static void DrawSphere(Vector3 center, float radius) => Record(nameof(DrawSphere), center, center, radius);
        public static void DrawWireSphere(Vector3 center, float radius) => Record(nameof(DrawWireSphere), center, center, radius);
        public static void DrawCube(Vector3 center, Vector3 size) => Record(nameof(DrawCube), center, size);
        public static void DrawWireCube(Vector3 center, Vector3 size) => Record(nameof(DrawWireCube), center, size);
        /// <summary>
        /// Unity draws a frustum here; this stub only records it, putting fov, maxRange and
        /// minRange in to's x, y and z and aspect in radius.
        /// </summary>
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) => Record(nameof(DrawFrustum), center, new Vector3(fov, maxRange, minRange), aspect);
    }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public static class GUI
    {
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }
}
