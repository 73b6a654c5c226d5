/*
 * Base sender for the trigger-listener logic. Setting triggerValue forwards the value to the
 * paired listener's ListenerValue through the overridable OnTriggerUpdateReceived. Like listeners,
 * it registers with LogicConnectionManager 0.1 s after enabling, using its grid cell truncated to
 * ints, unless it sits on a ghost tile or an unregistered tile.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Trigger : MonoBehaviour
{
    private float _triggerValue;

    public float triggerValue
    {
        get => _triggerValue;
        set
        {
            // Changes under 0.0001 are dropped, so setting the same value again sends nothing.
            if (System.Math.Abs(_triggerValue - value) < 0.0001f)
                return;
            
            _triggerValue = value;
            OnTriggerUpdateReceived(_triggerValue);
        }
    }

   
    public Vector2Int gridPosition;
    public Listener connectedListener;

    private void OnEnable()
    {
        Invoke("Init", 0.1f);
    }

    protected virtual void Init()
    {
        Vector3 gridPos = TileManager.Instance.WorldToGrid(transform.position);
        gridPosition = new Vector2Int((int)gridPos.x, (int)gridPos.z);
        
        Tile tile = GetComponent<Tile>();
        if (tile != null)
        {
            if (!TileManager.Instance.allTiles.Contains(tile) || tile.isGhostTile)
                return;
        }
        
        LogicConnectionManager.Instance.Register(this);
    }

    /// <summary>
    /// Calling this directly bypasses the change check and leaves triggerValue as it was.
    /// </summary>
    public virtual void OnTriggerUpdateReceived(float value)
    {
        if (connectedListener != null)
        {
            connectedListener.ListenerValue = value;
        }
    }
}
