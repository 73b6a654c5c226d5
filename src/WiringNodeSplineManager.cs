using UnityEngine;

/// <summary>
/// This script outsources spline node positions to the SplineRoadCreator. From there
/// they can be assigned to a tile to a WiringNode and the visual representation updated.
/// </summary>
public class WiringNodeSplineManager : MonoBehaviour
{
    /// <summary>
    /// Maximum world-unit shift of the middle node on x and z. It is rolled once, so the node keeps
    /// a fixed jitter.
    /// </summary>
    [Range(0f, 0.5f)]
    public float middleNodeRandomOffset;

    public WiringNode wiringNode;

    [Space]
    public Transform splineNode_Middle;

    [Space]
    public Transform splineNode_Left;
    public Transform splineNode_Forward;
    public Transform splineNode_Right;
    public Transform splineNode_Back;

    public bool nodeIsOnObstacle = false;
    
    private ObstacleMeshCreator _obstacleMeshCreator;
    private Vector3 _randomOffset;

    private void LateUpdate()
    {
        // The frame that first finds the creator only caches it and rolls the offset, then
        // returns. Positioning starts on the next frame. While TileManager has no creator, this
        // branch runs and returns every frame.
        if (_obstacleMeshCreator == null)
        {
            _obstacleMeshCreator = TileManager.Instance.obstacleMeshCreator;

            _randomOffset = new Vector3(
                Random.Range(-middleNodeRandomOffset, middleNodeRandomOffset),
                0,
                Random.Range(-middleNodeRandomOffset, middleNodeRandomOffset));
            
            return;
        }
        
        if (_obstacleMeshCreator == null)
        {
            return;
        }

        // Checks if the node is currently set on an obstacle. Which means we update the spline node pos.
        var nodePosition = transform.position;
        var tilemapData = _obstacleMeshCreator.GetTilemapDataAtWorldCoords(nodePosition);

        // A green channel above 0.1 leaves every spline node where it is this frame.
        if (tilemapData.g > 0.1f)
        {
            return;
        }
        
        // Red above 0.5 marks an obstacle cell. For example, r = 0.7 with obstacleMeshHeight 0.4
        // puts the node at y = 0.4, otherwise at y = 0.
        var yOffset = tilemapData.r > 0.5f ? _obstacleMeshCreator.obstacleMeshHeight : 0f;

        // The height is absolute, not added to the node's own y, while x and z keep the node's
        // position plus the fixed jitter.
        nodePosition = new Vector3(
            nodePosition.x + _randomOffset.x,
            yOffset,
            nodePosition.z + _randomOffset.z);
        
        splineNode_Middle.position = nodePosition;
        
        // Update spline nodes to align with floor if there is an obstacle.
        if (yOffset > 0.01f)
        {
            if (splineNode_Left != null)
            {
                var position = splineNode_Left.position;
                position = new Vector3(position.x, yOffset, position.z);
                splineNode_Left.position = position;
            }

            if (splineNode_Forward != null)
            {
                var position = splineNode_Forward.position;
                position = new Vector3(position.x, yOffset, position.z);
                splineNode_Forward.position = position;
            }

            if (splineNode_Right != null)
            {
                var position = splineNode_Right.position;
                position = new Vector3(position.x, yOffset, position.z);
                splineNode_Right.position = position;
            }

            if (splineNode_Back != null)
            {
                var position = splineNode_Back.position;
                position = new Vector3(position.x, yOffset, position.z);
                splineNode_Back.position = position;
            }
        }
        // Update connectors to align with floor if there is an obstacle.
        else
        {
            // Each direction is resolved separately. None or an unassigned arm transform leaves
            // that arm untouched.
            UpdateConnector(wiringNode.connector_A);
            UpdateConnector(wiringNode.connector_B);
            UpdateConnector(wiringNode.connector_C);
            UpdateConnector(wiringNode.connector_D);
        }
    }

    /// <summary>
    /// Updates the connector in a certain direction to the height of the connected wiring node.
    /// </summary>
    private void UpdateConnector(WiringNode.NodeConnectorDirection connector)
    {
        Transform transformToControl = null;
        // The offset is looked up even when no transform ends up being moved.
        var offset = GetOffsetForConnectedNode(connector);
        
        switch (connector)
        {
            case WiringNode.NodeConnectorDirection.Forward:
                if (splineNode_Forward != null)
                {
                    transformToControl = splineNode_Forward.transform;
                }
                break;
            case WiringNode.NodeConnectorDirection.Right:
                if (splineNode_Right != null)
                {
                    transformToControl = splineNode_Right.transform;
                }
                break;
            case WiringNode.NodeConnectorDirection.Back:
                if (splineNode_Back != null)
                {
                    transformToControl = splineNode_Back.transform;
                }
                break;
            case WiringNode.NodeConnectorDirection.Left:
                if (splineNode_Left != null)
                {
                    transformToControl = splineNode_Left.transform;
                }
                break;
            
            case WiringNode.NodeConnectorDirection.None:
            default:
                break;
        }

        if (transformToControl != null)
        {
            var position = transformToControl.position;
            position = new Vector3(position.x, offset, position.z);
            transformToControl.position = position;
        }
    }

    /// <summary>
    /// Returns the offset of the connected node in the direction connector. (0) for ground level, (_obstacleMeshCreator.obstacleMeshHeight) for an obstacle.
    /// </summary>
    /// <param name="nodeConnectorDirection">Connector direction</param>
    private float GetOffsetForConnectedNode(WiringNode.NodeConnectorDirection nodeConnectorDirection)
    {
        var connectedNode = wiringNode.GetConnectedNodeInDirection(nodeConnectorDirection);

        // No neighbour in that direction means ground level.
        if (connectedNode == null)
        {
            return 0f;
        }
        
        var tilemapData = _obstacleMeshCreator.GetTilemapDataAtWorldCoords(connectedNode.transform.position);
        // Uses the same red threshold as the node itself, so both ends of a wire agree on the
        // height.
        return tilemapData.r > 0.5f ? _obstacleMeshCreator.obstacleMeshHeight : 0f;
    }
}
