// Stand-in for Unity UI's UnityEngine.UI.ScrollRect, written for this project from its callers in src/.
// Real work: the normalized positions are read from and written to the content's position within the
// viewport; drags move the content (with elastic return and inertia, as Unity's defaults), and
// onValueChanged is raised in LateUpdate whenever the content moved. Scrollbars are not modelled.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        /// <summary>
        /// Unity's ScrollRect offers movementType and elasticity as settings, but this stub has
        /// neither, so the content always springs back elastically with this fixed 0.1.
        /// </summary>
        private const float Elasticity = 0.1f;

        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private bool _horizontal = true;
        [SerializeField] private bool _vertical = true;
        /// <summary>
        /// Unity also has an inertia switch. Here inertia is always on, and velocity decays by this
        /// rate per second once a drag ends.
        /// </summary>
        [SerializeField] private float _decelerationRate = 0.135f;
        /// <summary>
        /// In this stub the sensitivity is only stored: there is no scroll-wheel handler. Unity's
        /// ScrollRect moves the content by scrollSensitivity in OnScroll.
        /// </summary>
        [SerializeField] private float _scrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent _onValueChanged = new ScrollRectEvent();

        private Vector2 _velocity;
        private bool _dragging;
        private Vector2 _pointerStartLocalCursor;
        private Vector2 _contentStartPosition;
        private Vector2 _prevPosition;
        private Bounds _prevContentBounds;
        private Bounds _prevViewBounds;

        public RectTransform content { get => _content; set => _content = value; }
        public RectTransform viewport { get => _viewport; set => _viewport = value; }
        public bool horizontal { get => _horizontal; set => _horizontal = value; }
        public bool vertical { get => _vertical; set => _vertical = value; }
        public float decelerationRate { get => _decelerationRate; set => _decelerationRate = value; }
        public float scrollSensitivity { get => _scrollSensitivity; set => _scrollSensitivity = value; }
        public ScrollRectEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        private RectTransform viewRect => _viewport != null ? _viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        // ---- bounds, in the viewport's local space ----

        private Bounds ViewBounds
        {
            get
            {
                Rect r = viewRect.rect;
                return new Bounds(r.center, r.size);
            }
        }

        private Bounds ContentBounds
        {
            get
            {
                if (_content == null) return new Bounds();
                var corners = new Vector3[4];
                _content.GetWorldCorners(corners);
                RectTransform view = viewRect;
                var bounds = new Bounds(view.InverseTransformPoint(corners[0]), Vector3.zero);
                for (int i = 1; i < 4; i++) bounds.Encapsulate(view.InverseTransformPoint(corners[i]));

                // Content smaller than the view is padded around its pivot, as Unity does.
                Bounds view2 = ViewBounds;
                Vector3 size = bounds.size, centre = bounds.center;
                Vector2 pivot = _content.pivot;
                for (int axis = 0; axis < 2; axis++)
                {
                    float excess = view2.size[axis] - size[axis];
                    if (excess <= 0f) continue;
                    centre[axis] -= excess * (pivot[axis] - 0.5f);
                    size[axis] = view2.size[axis];
                }
                return new Bounds(centre, size);
            }
        }

        private float GetNormalizedPosition(int axis)
        {
            if (_content == null) return 0f;
            Bounds contentBounds = ContentBounds, viewBounds = ViewBounds;
            float hidden = contentBounds.size[axis] - viewBounds.size[axis];
            if (hidden <= 0f) return viewBounds.min[axis] > contentBounds.min[axis] ? 1f : 0f;
            return (viewBounds.min[axis] - contentBounds.min[axis]) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (_content == null) return;
            Bounds contentBounds = ContentBounds, viewBounds = ViewBounds;
            float hidden = contentBounds.size[axis] - viewBounds.size[axis];
            float contentMin = viewBounds.min[axis] - value * hidden;
            float delta = ViewToContentLocal(axis, contentMin - contentBounds.min[axis]);
            Vector2 position = _content.anchoredPosition;
            float newPosition = position[axis] + delta;
            if (Mathf.Abs(position[axis] - newPosition) > 0.01f)
            {
                position[axis] = newPosition;
                _content.anchoredPosition = position;
                _velocity[axis] = 0f;
            }
        }

        /// <summary>Converts a distance along an axis of the viewport's space into the content parent's space.</summary>
        private float ViewToContentLocal(int axis, float distance)
        {
            Transform parent = _content.parent;
            if (parent == null) return distance;
            Vector3 step = Vector3.zero;
            step[axis] = distance;
            Vector3 world = viewRect.TransformVector(step);
            Vector3 local = parent.InverseTransformDirection(world);
            Vector3 scale = parent.lossyScale;
            return scale[axis] == 0f ? local[axis] : local[axis] / scale[axis];
        }

        private Vector2 ContentOffsetOutside()
        {
            Bounds contentBounds = ContentBounds, viewBounds = ViewBounds;
            Vector2 offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 && !_horizontal || axis == 1 && !_vertical) continue;
                float minOffset = viewBounds.min[axis] - contentBounds.min[axis];
                float maxOffset = viewBounds.max[axis] - contentBounds.max[axis];
                if (minOffset < -0.001f) offset[axis] = ViewToContentLocal(axis, minOffset);
                else if (maxOffset > 0.001f) offset[axis] = ViewToContentLocal(axis, maxOffset);
            }
            return offset;
        }

        private Camera EventCamera
        {
            get
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                return canvas != null ? canvas.EventCamera : null;
            }
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            if (!_horizontal) position.x = _content.anchoredPosition.x;
            if (!_vertical) position.y = _content.anchoredPosition.y;
            _content.anchoredPosition = position;
        }

        // ---- drag handlers ----

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => _velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Unity ignores drags made with any button but the left one. This stub starts a drag
            // for any button.
            if (!IsActive() || _content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, EventCamera, out _pointerStartLocalCursor))
                return;
            _contentStartPosition = _content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || !IsActive() || _content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, EventCamera, out Vector2 localCursor))
                return;
            Vector2 pointerDelta = localCursor - _pointerStartLocalCursor;
            var delta = new Vector2(ViewToContentLocal(0, pointerDelta.x), ViewToContentLocal(1, pointerDelta.y));
            // Here the content follows the pointer one to one even past its edges. Unity's elastic
            // mode damps such overshoot with a rubber-band curve.
            SetContentAnchoredPosition(_contentStartPosition + delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData) => _dragging = false;

        // ---- movement ----

        protected virtual void LateUpdate()
        {
            if (_content == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = ContentOffsetOutside();
            if (!_dragging && (offset != Vector2.zero || _velocity != Vector2.zero))
            {
                Vector2 position = _content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (offset[axis] != 0f)
                    {
                        // Springs back inside over about the elasticity time.
                        float step = offset[axis] * Mathf.Clamp01(dt / Elasticity);
                        // Unity eases this return with SmoothDamp. Here each frame closes dt/0.1
                        // of the offset and snaps the rest once a step falls under 0.01.
                        position[axis] += Mathf.Abs(step) < 0.01f ? offset[axis] : step;
                        _velocity[axis] = 0f;
                    }
                    else
                    {
                        _velocity[axis] *= Mathf.Pow(_decelerationRate, dt);
                        if (Mathf.Abs(_velocity[axis]) < 1f) _velocity[axis] = 0f;
                        position[axis] += _velocity[axis] * dt;
                    }
                }
                SetContentAnchoredPosition(position);
            }

            if (_dragging && dt > 0f)
            {
                Vector2 newVelocity = (_content.anchoredPosition - _prevPosition) / dt;
                _velocity = Vector2.Lerp(_velocity, newVelocity, dt * 10f);
            }

            Bounds contentBounds = ContentBounds, viewBounds = ViewBounds;
            if (contentBounds != _prevContentBounds || viewBounds != _prevViewBounds || _content.anchoredPosition != _prevPosition)
            {
                _onValueChanged.Invoke(normalizedPosition);
                _prevPosition = _content.anchoredPosition;
                _prevContentBounds = contentBounds;
                _prevViewBounds = viewBounds;
            }
        }

        protected override void OnDisable()
        {
            _dragging = false;
            _velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
