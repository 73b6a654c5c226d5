// Stand-in for the Unity engine's UnityEngine.Rigidbody and ForceMode, written for this project from
// its callers in src/. Nothing is simulated: position and rotation are the transform's, and a force
// changes the stored velocity as one physics step would.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float _mass = 1f;
        [SerializeField] private bool _isKinematic;
        private Vector3 _velocity;

        public bool isKinematic
        {
            get => _isKinematic;
            set => _isKinematic = value;
        }

        public Vector3 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => this.position = position;

        public void MoveRotation(Quaternion rot) => rotation = rot;

        /// <summary>Adds the velocity change the force would give over one physics step (none while kinematic).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (_isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force:
                    _velocity += force * (Time.fixedDeltaTime / _mass);
                    break;
                case ForceMode.Acceleration:
                    _velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    _velocity += force / _mass;
                    break;
                case ForceMode.VelocityChange:
                    _velocity += force;
                    break;
            }
        }
    }
}
