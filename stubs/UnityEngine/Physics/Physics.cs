// Stand-in for the Unity engine's UnityEngine.Physics (ray casts) and RaycastHit, written for this
// project from its callers in src/. Casts test the enabled colliders of active objects; textureCoord
// is (0, 0), as Unity reports for colliders that are not meshes.
namespace UnityEngine
{
    public static class Physics
    {
        private const int IgnoreRaycastLayer = 2;

        /// <summary>Casts against every enabled collider on an active object, returning the nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            bool found = false;
            foreach (GameObject go in Host.GameObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.layer == IgnoreRaycastLayer) continue;
                foreach (Component component in go.components.ToArray())
                {
                    if (!(component is Collider collider) || collider.destroyed || !collider.enabled) continue;
                    if (!collider.Intersect(ray, maxDistance, out float distance, out Vector3 normal)) continue;
                    if (found && distance >= hitInfo.distance) continue;
                    found = true;
                    hitInfo = new RaycastHit(collider, ray.GetPoint(distance), normal, distance);
                }
            }
            return found;
        }
    }

    public struct RaycastHit
    {
        private readonly Collider _collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            _collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider => _collider;

        public Transform transform => _collider != null ? _collider.transform : null;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Vector2 textureCoord => Vector2.zero;
    }
}
