// Stand-in for the Unity engine's UnityEngine.Canvas, written for this project from its callers in src/.
// Nothing is drawn: a root canvas drives its RectTransform to fill the screen (screen pixels for an
// overlay canvas, a plane in front of its camera otherwise), scaled by its CanvasScaler, and
// preWillRenderCanvases is raised once a frame, followed by a pass of the layout groups.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>Raised once a frame, before canvases are laid out and drawn.</summary>
        public static event WillRenderCanvases preWillRenderCanvases;

        private static readonly List<Canvas> Enabled = new List<Canvas>();

        [SerializeField] private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera _worldCamera;
        [SerializeField] private float _scaleFactor = 1f;
        [SerializeField] private float _planeDistance = 100f;
        [SerializeField] private int _sortingOrder;

        static Canvas()
        {
            Host.Render += RenderFrame;
            Host.ResetHooks += () =>
            {
                preWillRenderCanvases = null;
                Enabled.Clear();
            };
        }

        public RenderMode renderMode
        {
            get => _renderMode;
            set => _renderMode = value;
        }

        public Camera worldCamera
        {
            get => _worldCamera;
            set => _worldCamera = value;
        }

        /// <summary>Set by a CanvasScaler on a root canvas each frame; otherwise what was set (1 by default).</summary>
        public float scaleFactor
        {
            get => _scaleFactor;
            set => _scaleFactor = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }

        internal bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        /// <summary>The camera that maps screen points onto this canvas: null for an overlay canvas.</summary>
        internal Camera EventCamera
        {
            get
            {
                Canvas root = RootCanvas;
                return root._renderMode == RenderMode.ScreenSpaceOverlay
                       || root._renderMode == RenderMode.ScreenSpaceCamera && root._worldCamera == null
                    ? null
                    : root._worldCamera;
            }
        }

        internal Canvas RootCanvas
        {
            get
            {
                Canvas[] all = GetComponentsInParent<Canvas>(true);
                return all.Length == 0 ? this : all[all.Length - 1];
            }
        }

        internal static IEnumerable<Canvas> EnabledCanvases => Enabled.Where(c => !c.destroyed && c.isActiveAndEnabled);

        internal override void OnEnabled()
        {
            if (!Enabled.Contains(this)) Enabled.Add(this);
            Drive();
        }

        internal override void OnDisabled() => Enabled.Remove(this);

        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in EnabledCanvases.ToList()) canvas.Drive();
            LayoutGroup.LayoutAll();
        }

        private static void RenderFrame()
        {
            foreach (Canvas canvas in EnabledCanvases.ToList()) canvas.Drive();
            preWillRenderCanvases?.Invoke();
            LayoutGroup.LayoutAll();
        }

        /// <summary>Places a root screen-space canvas over the screen, as Unity drives its RectTransform.</summary>
        internal void Drive()
        {
            if (destroyed || !isRootCanvas || _renderMode == RenderMode.WorldSpace) return;
            var rect = (RectTransform)transform;
            var scaler = GetComponent<CanvasScaler>();
            if (scaler != null && scaler.isActiveAndEnabled) _scaleFactor = scaler.ComputeScaleFactor();
            float s = _scaleFactor <= 0f ? 1f : _scaleFactor;
            float w = Screen.width, h = Screen.height;

            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(w / s, h / s);

            if (_renderMode == RenderMode.ScreenSpaceCamera && _worldCamera != null)
            {
                Camera cam = _worldCamera;
                Vector3 centre = cam.ScreenToWorldPoint(new Vector3(w * 0.5f, h * 0.5f, _planeDistance));
                Vector3 right = cam.ScreenToWorldPoint(new Vector3(w * 0.5f + 1f, h * 0.5f, _planeDistance));
                float worldPerPixel = (right - centre).magnitude;
                rect.rotation = cam.transform.rotation;
                rect.localScale = Vector3.one * (worldPerPixel * s);
                rect.position = centre;
            }
            else
            {
                rect.rotation = Quaternion.identity;
                rect.localScale = new Vector3(s, s, s);
                rect.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
            }
        }
    }
}
