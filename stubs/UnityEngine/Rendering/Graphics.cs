// Stand-in for the Unity engine's immediate drawing APIs (UnityEngine.Graphics, GL, Gizmos, GUI,
// GUIStyle), written for this project from its callers in src/.
// Nothing is drawn: Graphics calls are recorded in a list a host can read; GL, Gizmos and GUI
// drawing calls do nothing (Gizmos keeps its colour and matrix so they read back).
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

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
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
