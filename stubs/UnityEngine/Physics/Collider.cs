// Stand-in for the Unity engine's UnityEngine.Collider, BoxCollider and SphereCollider, written for
// this project from its callers in src/. Shapes answer ray casts; nothing collides or simulates.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>The world-space box around the shape.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Distance along a ray (unit direction) to where it enters the shape; a ray that starts inside misses.</summary>
        internal virtual bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            // Shapes that do not override this are never hit by ray casts in this stub, whereas in
            // Unity every collider shape can be hit.
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 _center = Vector3.zero;
        [SerializeField] private Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        public Vector3 size
        {
            get => _size;
            set => _size = value;
        }

        /// <summary>
        /// The box is computed even when the collider is disabled or its object is inactive,
        /// whereas Unity then reports an empty box; the same holds for SphereCollider.bounds.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 half = _size * 0.5f;
                var result = new Bounds(transform.TransformPoint(_center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    result.Encapsulate(transform.TransformPoint(_center + corner));
                }
                return result;
            }
        }

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin) - _center;
            Vector3 direction = toLocal.MultiplyVector(ray.direction);
            Vector3 half = _size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], h = Mathf.Abs(half[axis]);
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < -h || o > h) return false;
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            if (enterAxis < 0 || enter < 0f || enter > maxDistance) return false;
            distance = enter;
            Vector3 localNormal = Vector3.zero;
            localNormal[enterAxis] = direction[enterAxis] > 0f ? -1f : 1f;
            normal = toLocal.transpose.MultiplyVector(localNormal).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 _center = Vector3.zero;
        [SerializeField] private float _radius = 0.5f;

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        public float radius
        {
            get => _radius;
            set => _radius = value;
        }

        private float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return Mathf.Abs(_radius) * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(_center), Vector3.one * (2f * WorldRadius));

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 center = transform.TransformPoint(_center);
            float r = WorldRadius;
            Vector3 toOrigin = ray.origin - center;
            float b = Vector3.Dot(toOrigin, ray.direction);
            float c = toOrigin.sqrMagnitude - r * r;
            if (c <= 0f) return false;
            float discriminant = b * b - c;
            if (discriminant < 0f) return false;
            float t = -b - Mathf.Sqrt(discriminant);
            if (t < 0f || t > maxDistance) return false;
            distance = t;
            normal = (ray.GetPoint(t) - center).normalized;
            return true;
        }
    }
}
