/*
 * Turns this object every frame to face target, with world up kept as up.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour {
    public Transform target;
    
    private void Update() {
        transform.LookAt(target, Vector3.up);
    }
}
