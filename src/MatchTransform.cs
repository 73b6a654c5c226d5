/*
 * Eases this object toward a stored position, rotation and local scale every frame.
 * MatchThisTransform records the target only once, so later movement of the target is ignored
 * until it is called again.
 */
using UnityEngine;

public class MatchTransform : MonoBehaviour {
    private Vector3 positionToMatch;
    private Vector3 scaleToMatch;
    private Quaternion rotationToMatch;
    public float lerpSpeed = 0.125f;
    
    public void MatchThisTransform(Transform transformToMatch) {
        positionToMatch = transformToMatch.position;
        rotationToMatch = transformToMatch.rotation;
        scaleToMatch = transformToMatch.localScale;
    }

    private void MoveToTransform(float t) {
        transform.position = Vector3.Lerp(transform.position, positionToMatch, t);
        transform.rotation = Quaternion.Lerp(transform.rotation, rotationToMatch, t);
        transform.localScale = Vector3.Lerp(transform.localScale, scaleToMatch, t);
    }

    private void Update() {
        // The fraction is deltaTime / lerpSpeed. At 60 fps with 0.125, about 0.13 of the remaining
        // gap closes each frame, and a frame longer than lerpSpeed snaps straight to the target.
        MoveToTransform(Time.deltaTime / lerpSpeed);
    }
}
