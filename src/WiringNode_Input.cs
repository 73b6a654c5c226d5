/*
 * Power source of the wiring graph. After 0.1 s the non-ghost copy claims Instance and collects
 * every WiringNode in the scene. Each frame it unpowers all non-source nodes, floods power
 * depth-first from its own node through neighbourNodes, and notifies each node left unpowered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WiringNode_Input : MonoBehaviour {
    
    public static WiringNode_Input Instance;

    public WiringNode[] allWiringNodes;
    public WiringNode thisWiringNode;

    private readonly List<WiringNode> _nodesChecked = new List<WiringNode>();

    private void Start() {
        Invoke(nameof(Init), 0.1f);
    }

    private void Init() {
        if (!GetComponent<Tile>().isGhostTile) {
            Instance = this;
            GatherWiringNodes();
        }
        
        // The own node is powered and notified even in a ghost copy.
        thisWiringNode.isPowered = true;
        thisWiringNode.PowerStateChanged();
    }

    private void OnDisable() {
        // Only the copy that claimed Instance clears it; a ghost copy never claims it.
        if (Instance == this)
            Instance = null;
    }

    private void GatherWiringNodes() {
        allWiringNodes = FindObjectsOfType<WiringNode>();
    }

    private void Update() {
        IterateThroughNeighbours();
    }

    [ContextMenu("Iterate through neighbours")]
    private void IterateThroughNeighbours() {

        // The reset does not notify; nodes hear about changes only from the flood or from the
        // final pass.
        foreach (var wiringNode in allWiringNodes) {
            if (!wiringNode.isPowerSource)
                wiringNode.isPowered = false;
        }
        
        _nodesChecked.Clear();
        SetNeighbourNodePowerState(thisWiringNode);

        // Nodes the flood did not reach are notified every frame.
        foreach (var wiringNode in allWiringNodes) {
            if (!wiringNode.isPowered)
                wiringNode.PowerStateChanged();
        }
    }

    /// <summary>
    /// Copies the current node's state to each unvisited neighbour, notifying only on change; after
    /// the reset, each reached node goes from false to true and is notified every frame. The
    /// visited list stops cycles.
    /// </summary>
    private void SetNeighbourNodePowerState(WiringNode currentNode) {
        _nodesChecked.Add(currentNode);
        var list = currentNode.neighbourNodes.Where(neighbourNode => neighbourNode is not null)
            .Where(neighbourNode => !_nodesChecked.Contains(neighbourNode));
        foreach (var node in list) {
            if (node.isPowered != currentNode.isPowered) {
                node.isPowered = currentNode.isPowered;
                node.PowerStateChanged();
            }

            SetNeighbourNodePowerState(node);
        }
    }
}
