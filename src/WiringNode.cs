/*
 * A node in a wiring graph. Each node has up to four connector directions and looks up which other
 * nodes have a connector end touching one of its own. The results go into neighbourNodes, one slot
 * per connector, and WiringNode_Input walks these arrays to set isPowered and call
 * PowerStateChanged. PowerStateChanged raises OnPowerStateChanged and updates the animator. Nodes
 * on movable tiles rescan while their tile is on the current path, and after their tile stops
 * being raised they trigger a rescan of all nodes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class WiringNode : MonoBehaviour {

    public enum NodeConnectorDirection {
        Forward,
        Right,
        Back,
        Left,
        None
    }

    /// <summary>
    /// Raised by PowerStateChanged; WiringNode_Output subscribes to it.
    /// </summary>
    public event NotifyPowerStateChange OnPowerStateChanged;
    public delegate void NotifyPowerStateChange();
    
    /// <summary>
    /// Edge length of the cube around a connector end, so two ends match when they lie within 0.05
    /// of each other on every axis.
    /// </summary>
    private const float BoundsSize = 0.1f;
    
    public Tile tile;
    public NodeConnectorDirection connector_A;
    public NodeConnectorDirection connector_B = NodeConnectorDirection.Right;
    public NodeConnectorDirection connector_C = NodeConnectorDirection.Back;
    public NodeConnectorDirection connector_D = NodeConnectorDirection.Left;
    /// <summary>
    /// Slots 0 to 3 follow connectors A to D; a slot is null where no node matched.
    /// </summary>
    public WiringNode[] neighbourNodes;
    
    [Space]
    public Animator animator;
    public bool isPowered;
    public bool isPowerSource;

    private ObstacleMeshCreator _obstacleMeshCreator;

    private bool _tileWasRaised = false;
    /// <summary>
    /// Set by CheckIfTileOnPath from TileManager's settled callback.
    /// </summary>
    private bool _tileIsOnCurrentPath = false;

    private IEnumerator Start() {
        // Allocated before the wait, so the array is non-null during the delay even though every
        // slot stays null until GetConnectedNodes runs.
        neighbourNodes = new WiringNode[4];
        
        yield return new WaitForSeconds(0.125f);
        
        _obstacleMeshCreator = TileManager.Instance.obstacleMeshCreator;

        if (tile != null) {
            // Only movable, non-ghost tiles subscribe to path checks.
            if (tile.tileState != Tile.TileState.Immovable && !tile.isGhostTile) {
                TileManager.Instance.CheckTilesAreSettled += CheckIfTileOnPath;
            }
        }

        GetConnectedNodes();
    }

    private void CheckIfTileOnPath(bool settled) {
        // Evaluated only when tiles become unsettled; the result holds until the next unsettled
        // notification.
        if (!settled) {
            _tileIsOnCurrentPath = PathManager.Instance.pathObject.path.Contains(tile);
        }
    }

    private void Update() {
        if (tile == null)
            return;

        // While on the path, this node rescans every frame; if it has any neighbour, all nodes
        // rescan so they see the changed link. The early return skips the raised-state tracking.
        if (_tileIsOnCurrentPath) {
            GetConnectedNodes();
            if (neighbourNodes.Any(node => node is not null)) {
                foreach (var wiringNode in WiringNode_Input.Instance.allWiringNodes) {
                    wiringNode.GetConnectedNodes();
                }
            }
            return;
        }
       
        // Two-phase check: first record that the tile is raised, then on the first frame it no
        // longer is, rescan every node once and clear the flag.
        if (_tileWasRaised) {
            if (tile.tileState == Tile.TileState.Raised)
                return;
            foreach (var wiringNode in WiringNode_Input.Instance.allWiringNodes) {
                wiringNode.GetConnectedNodes();
            }

            _tileWasRaised = false;
        } else {
            _tileWasRaised = tile.tileState == Tile.TileState.Raised;
        }
    }

    private void GetConnectedNodes() {
        neighbourNodes[0] = GetConnectedNodeInDirection(connector_A);
        neighbourNodes[1] = GetConnectedNodeInDirection(connector_B);
        neighbourNodes[2] = GetConnectedNodeInDirection(connector_C);
        neighbourNodes[3] = GetConnectedNodeInDirection(connector_D);
    }

    /// <summary>
    /// Another node matches when any of its non-None connector ends lies in the small cube at this
    /// node's connector end. Example: this node at (0,0,0) with Right has its end at (0.5,0,0), and
    /// a node at (1,0,0) with Left also ends at (0.5,0,0), so they match. The first match in list
    /// order wins.
    /// </summary>
    public WiringNode GetConnectedNodeInDirection(NodeConnectorDirection direction) {
        if (WiringNode_Input.Instance is null || direction == NodeConnectorDirection.None)
            return null;
        
        var dir = GetDirectionFromConnector(direction);

        var bounds = new Bounds(transform.position + dir, Vector3.one * BoundsSize);
        return WiringNode_Input.Instance.allWiringNodes
            .Select(wiringNode => new {wiringNode, nodePosition = wiringNode.transform.position})
            .Where(a => a.wiringNode != this && 
                        ((a.wiringNode.connector_A != NodeConnectorDirection.None && bounds.Contains(a.nodePosition + GetDirectionFromConnector(a.wiringNode.connector_A))) ||
                         (a.wiringNode.connector_B != NodeConnectorDirection.None && bounds.Contains(a.nodePosition + GetDirectionFromConnector(a.wiringNode.connector_B))) ||
                         (a.wiringNode.connector_C != NodeConnectorDirection.None && bounds.Contains(a.nodePosition + GetDirectionFromConnector(a.wiringNode.connector_C))) ||
                         (a.wiringNode.connector_D != NodeConnectorDirection.None && bounds.Contains(a.nodePosition + GetDirectionFromConnector(a.wiringNode.connector_D))))
                       )
            .Select(a => a.wiringNode)
            .FirstOrDefault();
    }

    /// <summary>
    /// Offsets of half a tile toward each side; None gives Vector3.zero, which DrawConnectorGizmos
    /// uses to skip drawing.
    /// </summary>
    private static Vector3 GetDirectionFromConnector(NodeConnectorDirection direction) {
        switch (direction) {
            case NodeConnectorDirection.Forward:
                return new Vector3(0f, 0f, 0.5f);
            case NodeConnectorDirection.Right:
                return new Vector3(0.5f, 0f, 0f);
            case NodeConnectorDirection.Back:
                return new Vector3(0f, 0f, -0.5f);
            case NodeConnectorDirection.Left:
                return new Vector3(-0.5f, 0f, 0f);
            default:
                break;
        }

        return Vector3.zero;
    }
    
    private void OnDrawGizmos() {
        DrawConnectorGizmos(connector_A);
        DrawConnectorGizmos(connector_B);
        DrawConnectorGizmos(connector_C);
        DrawConnectorGizmos(connector_D);

        // The sphere takes the obstacle map colour at this spot and is lifted to the obstacle mesh
        // height when the red channel is above 0.5.
        if (_obstacleMeshCreator != null) {
            var debugColor = _obstacleMeshCreator.GetTilemapDataAtWorldCoords(transform.position);
            
            var localPos = Vector3.zero;
            if (debugColor.r > 0.5f) {
                localPos.y = _obstacleMeshCreator.obstacleMeshHeight;
            }

            Gizmos.color = debugColor;
            Gizmos.DrawSphere(transform.position + localPos, BoundsSize);
        }
    }

    private void DrawConnectorGizmos(NodeConnectorDirection direction) {
        var dir = GetDirectionFromConnector(direction);

        if (dir == Vector3.zero)
            return;

        // Red when the connector has no match or the node is unpowered, cyan otherwise; every
        // redraw runs a full neighbour scan.
        Gizmos.color = GetConnectedNodeInDirection(direction) == null || !isPowered ? Color.red : Color.cyan;
        
        var pos = transform.position;
        Gizmos.DrawLine(pos + dir, pos);
        Gizmos.DrawSphere(pos + dir, 0.05f);
    }

    /// <summary>
    /// Called by WiringNode_Input; listeners run first, then the animator's IsPowered is set.
    /// </summary>
    public void PowerStateChanged() {
        OnPowerStateChanged?.Invoke();
        
        if (animator != null)
            animator.SetBool("IsPowered", isPowered);
    }
}
