// Stand-in for the Unity engine's UnityEngine.Camera, written for this project from its callers in src/.
// Projection maths is real; nothing is drawn: each frame a render pass only sends the camera and
// renderer messages (OnWillRenderObject, OnPreRender, OnRenderObject, OnPostRender, OnRenderImage)
// and counts renders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> EnabledCameras = new List<Camera>();

        [SerializeField] private bool _orthographic;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private float _farClipPlane = 1000f;
        [SerializeField] private Color _backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private float _depth;
        [SerializeField] private RenderTexture _targetTexture;
        private bool _customProjection;
        private Matrix4x4 _projectionMatrix;
        private bool _rendering;

        static Camera()
        {
            Host.Render += RenderAll;
            Host.ResetHooks += () => EnabledCameras.Clear();
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
            => EnabledCameras.FirstOrDefault(c => !c.destroyed && c.isEnabledNow && c.gameObject.CompareTag("MainCamera"));

        public bool orthographic { get => _orthographic; set => _orthographic = value; }
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }
        public float nearClipPlane { get => _nearClipPlane; set => _nearClipPlane = value; }
        public float farClipPlane { get => _farClipPlane; set => _farClipPlane = value; }
        public Color backgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        public CameraClearFlags clearFlags { get => _clearFlags; set => _clearFlags = value; }
        public int cullingMask { get => _cullingMask; set => _cullingMask = value; }
        public float depth { get => _depth; set => _depth = value; }
        public RenderTexture targetTexture { get => _targetTexture; set => _targetTexture = value; }

        /// <summary>How many times this camera has rendered (each frame while enabled, and each Render call).</summary>
        public int renderCount { get; private set; }

        /// <summary>
        /// This stub has no viewport rect or pixelRect, so a camera always covers its whole target.
        /// In Unity, rect can confine a camera to part of the screen, and the screen and viewport
        /// conversions follow it.
        /// </summary>
        internal int pixelWidth => _targetTexture != null ? _targetTexture.width : Screen.width;

        internal int pixelHeight => _targetTexture != null ? _targetTexture.height : Screen.height;

        /// <summary>Width over height of the target: the target texture, or else the screen.</summary>
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_customProjection) return _projectionMatrix;
                if (_orthographic)
                {
                    // Here aspect always comes from the target's pixel size. Unity also lets
                    // aspect be set, and ResetAspect brings back the computed value.
                    float halfWidth = _orthographicSize * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -_orthographicSize, _orthographicSize, _nearClipPlane, _farClipPlane);
                }
                return Matrix4x4.Perspective(_fieldOfView, aspect, _nearClipPlane, _farClipPlane);
            }
            set
            {
                _customProjection = true;
                _projectionMatrix = value;
            }
        }

        public void ResetProjectionMatrix() => _customProjection = false;

        /// <summary>World to camera space, OpenGL style: the camera looks down its local -z here.</summary>
        internal Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        // ---- projection ----

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // worldToCameraMatrix is read-only in this stub and always follows the transform.
            // Unity's can be overridden with a custom matrix.
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>The world point at the viewport position whose z is the distance along the camera's forward axis.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float ndcX = position.x * 2f - 1f, ndcY = position.y * 2f - 1f;
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            Vector3 near = Unproject(inverseProjection, ndcX, ndcY, -1f);
            Vector3 far = Unproject(inverseProjection, ndcX, ndcY, 1f);
            float span = far.z - near.z;
            float t = span == 0f ? 0f : (-position.z - near.z) / span;
            Vector3 view = near + (far - near) * t;
            return worldToCameraMatrix.inverse.MultiplyPoint(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane));
            Vector3 end = ViewportToWorldPoint(new Vector3(position.x, position.y, _farClipPlane));
            return new Ray(origin, (end - origin).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        private static Vector3 Unproject(Matrix4x4 inverseProjection, float x, float y, float z)
        {
            Vector4 v = inverseProjection * new Vector4(x, y, z, 1f);
            float w = v.w == 0f ? 1e-7f : v.w;
            return new Vector3(v.x / w, v.y / w, v.z / w);
        }

        // ---- copy ----

        /// <summary>Copies the other camera's settings, its transform's position and rotation, and its layer.</summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            _orthographic = other._orthographic;
            _orthographicSize = other._orthographicSize;
            _fieldOfView = other._fieldOfView;
            _nearClipPlane = other._nearClipPlane;
            _farClipPlane = other._farClipPlane;
            _backgroundColor = other._backgroundColor;
            _clearFlags = other._clearFlags;
            _cullingMask = other._cullingMask;
            _depth = other._depth;
            _targetTexture = other._targetTexture;
            _customProjection = other._customProjection;
            _projectionMatrix = other._projectionMatrix;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        // ---- rendering ----

        internal override void OnEnabled()
        {
            if (!EnabledCameras.Contains(this)) EnabledCameras.Add(this);
        }

        internal override void OnDisabled() => EnabledCameras.Remove(this);

        internal override void OnDestroyed() => EnabledCameras.Remove(this);

        /// <summary>Renders this camera now, enabled or not.</summary>
        public void Render() => RenderPass();

        private static void RenderAll()
        {
            List<Camera> cameras = EnabledCameras
                .Where(c => !c.destroyed && c.isEnabledNow)
                .OrderBy(c => c._targetTexture == null)
                .ThenBy(c => c._depth)
                .ToList();
            foreach (Camera camera in cameras)
                if (!camera.destroyed && camera.isEnabledNow) camera.RenderPass();
        }

        private void RenderPass()
        {
            if (_rendering)
            {
                Debug.LogError("Recursive rendering is not supported.");
                return;
            }
            _rendering = true;
            try
            {
                renderCount++;
                List<GameObject> seen = VisibleRendererObjects();
                foreach (GameObject go in seen) Send(go, "OnWillRenderObject");
                Send(gameObject, "OnPreRender");
                foreach (GameObject go in seen) Send(go, "OnRenderObject");
                Send(gameObject, "OnPostRender");
                SendRenderImage();
            }
            finally
            {
                _rendering = false;
            }
        }

        /// <summary>The objects of enabled renderers on active objects in layers this camera draws; marks those renderers visible.</summary>
        private List<GameObject> VisibleRendererObjects()
        {
            var result = new List<GameObject>();
            foreach (GameObject go in Host.GameObjects.ToList())
            {
                // Only the culling mask decides visibility here. Unlike Unity, there is no frustum
                // or occlusion culling, so a renderer behind the camera still counts as visible
                // and still gets OnWillRenderObject.
                if (go.destroyed || !go.activeInHierarchy || (_cullingMask & (1 << go.layer)) == 0) continue;
                bool any = false;
                foreach (Component c in go.components)
                {
                    if (c.destroyed || !(c is Renderer r) || !r.enabled) continue;
                    r.lastVisibleFrame = Time.frameCount;
                    any = true;
                }
                if (any) result.Add(go);
            }
            return result;
        }

        /// <summary>OnRenderImage(source, destination) on this camera's behaviours: the frame in a temporary texture, into the target texture (null: the screen).</summary>
        private void SendRenderImage()
        {
            foreach (Component c in gameObject.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.isEnabledNow) continue;
                var method = mb.GetType().GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (method == null || method.GetParameters().Length != 2) continue;
                // Since nothing is drawn, this temporary source holds no rendered pixels. In
                // Unity, source carries the camera's rendered image.
                RenderTexture source = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24, RenderTextureFormat.Default);
                try
                {
                    method.Invoke(mb, new object[] { source, _targetTexture });
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                RenderTexture.ReleaseTemporary(source);
            }
        }

        private static void Send(GameObject go, string message)
        {
            if (go == null) return;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.isEnabledNow) Messages.Call(mb, message);
        }
    }
}
