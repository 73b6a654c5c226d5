/*
 * Places this object at the middle of TileManager's grid. If setCameraPosition is set, it also
 * moves the child camera cameraDistance units back along its view direction and refreshes the
 * tiles.
 */
using UnityEngine;

public class SnapToCenterOfGrid : MonoBehaviour
{
    public float cameraDistance = 10;
    public float yOffset = 0;
    public bool setCameraPosition = true;
    
    private TileManager _tileManager;

    private void Start()
    {
        Invoke(nameof(UpdatePosition), Time.deltaTime);
    }

    private void UpdatePosition()
    {
        _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
        // Grid x maps to world x and grid y to world z; e.g. an 8 by 6 grid gives (4, yOffset, 3).
        Vector3 targetPosition = new Vector3(_tileManager.gridSize.x / 2f, yOffset, _tileManager.gridSize.y / 2f);
        transform.position = targetPosition;
        if (!setCameraPosition) return;
        var cameraTransform = GetComponentInChildren<Camera>().transform;
        cameraTransform.position = transform.position - cameraTransform.forward * cameraDistance;
        _tileManager.RefreshTiles(true);
    }
}
