// Stand-in for the Unity engine's UnityEngine.Collision and ContactPoint, written for this project
// from its callers in src/. Nothing detects collisions: a host builds one and sends it as a message
// (e.g. gameObject.SendMessage("OnCollisionEnter", collision)).
using System;

namespace UnityEngine
{
    public struct ContactPoint
    {
        /// <summary>A contact at a world point (for a host building a Collision).</summary>
        public ContactPoint(Vector3 point)
        {
            this.point = point;
        }

        public Vector3 point { get; }
    }

    public class Collision
    {
        private readonly ContactPoint[] _contacts;

        /// <summary>A collision with the given other collider (for a host to send as a message).</summary>
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            _contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Transform transform => collider != null ? collider.transform : null;

        public Vector3 relativeVelocity { get; }

        public ContactPoint GetContact(int index)
        {
            if (index < 0 || index >= _contacts.Length)
                throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
            return _contacts[index];
        }
    }
}
