/*
 * Each time the object is enabled, sets its y to the obstacleMeshHeight of the first
 * ObstacleMeshCreator found, in world or local coordinates as transformSpace says, and leaves x
 * and z unchanged.
 */
using UnityEngine;

public class MatchHeightToObstacleMesh : MonoBehaviour {
    public Space transformSpace = Space.World;

    private void OnEnable() {
        float heightToMatch = FindObjectOfType<ObstacleMeshCreator>().obstacleMeshHeight;
        Transform thisTransform = transform;
        Vector3 position = transformSpace == Space.World ? thisTransform.position : thisTransform.localPosition;
        position.y = heightToMatch;
        if (transformSpace == Space.World) {
            thisTransform.position = position;
        }
        else {
            thisTransform.localPosition = position;
        }
    }
}
