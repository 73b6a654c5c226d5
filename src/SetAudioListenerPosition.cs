using UnityEngine;

public class SetAudioListenerPosition : MonoBehaviour {
    public Transform audioListenerTransform;
    public bool useTopDownAudioDirection = false;
    
    //This height determines how high the player has to be before the audio starts tracking them.
    //The audio listener can follow the target position below what level the player is at. 
    public float floorHeight = 3f;
    
    private Transform _thisTransform;

    private void Awake() {
        _thisTransform = transform;
        // The listener is detached so it can be placed in world space rather than following this
        // transform's hierarchy.
        audioListenerTransform.SetParent(null);
    }
    
    private void Update() {
        if (!useTopDownAudioDirection) {
            audioListenerTransform.SetPositionAndRotation(CalculatePosition(), _thisTransform.rotation);
        } else {
            audioListenerTransform.position = CalculateOverheadPosition();
            Vector3 eulerAngles = _thisTransform.eulerAngles;
            // A pitch of 90 degrees faces the listener straight down while keeping this
            // transform's yaw and roll.
            audioListenerTransform.eulerAngles = new Vector3(90f, eulerAngles.y, eulerAngles.z);
        }
    }

    private Vector3 CalculatePosition() {
        if (_thisTransform == null) {
            _thisTransform = transform;
        }

        //Get ray from the camera to where the position below it will be, in this case 
        Ray ray = new Ray(_thisTransform.position, _thisTransform.forward);

        // Below floorHeight the listener sits at this transform itself.
        if (floorHeight > _thisTransform.position.y) {
            return _thisTransform.position;
        }
        
        //This plane is based on the fact that the playable field will always be in a horizontal plane. Y is up, man. 
        Plane plane = new Plane(Vector3.up, Vector3.up * floorHeight);
        // Raycast's return value is ignored. When the ray runs parallel to the plane dist is 0,
        // and when the plane is behind the ray dist is negative.
        plane.Raycast(ray, out float dist);

        // Clamps on magnitude and keeps the sign, so a plane far behind the ray puts the
        // listener 50 units back along forward.
        if (Mathf.Abs(dist) > 50f) {
            dist = Mathf.Sign(dist) * 50f;
        }
        return ray.GetPoint(dist);
    }

    private Vector3 CalculateOverheadPosition() {
        if (_thisTransform == null) {
            _thisTransform = transform;
        }

        Ray ray = new Ray(_thisTransform.position, _thisTransform.forward);
        // The ray is intersected with the y = 0 plane, and then the point is lifted to
        // floorHeight.
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        plane.Raycast(ray, out float dist);

        Vector3 point = ray.GetPoint(dist);
        point.y = floorHeight;
        return point;
    }

    private void OnDrawGizmosSelected() {
        if (!useTopDownAudioDirection) {
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(CalculatePosition(), Vector3.one * 0.25f);
        } else {
            Gizmos.color = Color.green;
            Gizmos.DrawCube(CalculateOverheadPosition(), Vector3.one * 0.25f);
        }
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(audioListenerTransform.position, audioListenerTransform.position + audioListenerTransform.forward * 5f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(audioListenerTransform.position, audioListenerTransform.position + audioListenerTransform.up * 5f);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(audioListenerTransform.position, audioListenerTransform.position + audioListenerTransform.right * 5f);
    }
}
