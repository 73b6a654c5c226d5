/*
 * A trigger that combines several child triggers into one value. After registering, it finds the
 * triggers at childTriggerCoords and gives each one a proxy Listener component on this object as
 * its connected listener. Whenever a proxy's value changes, OnTriggerUpdateReceived folds all
 * proxy values into one number according to registerValue. It then sends that number, scaled by
 * valueMultiplier, to this trigger's own listener.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class MultiTrigger : Trigger
{
    public float valueMultiplier = 1f;
    public List<Trigger> _childTriggers = new List<Trigger>();

    public RegisterValue registerValue;
    public List<Vector2Int> childTriggerCoords;
    float _prevValue;

    List<Listener> _proxyListeners = new List<Listener>();
    

    /// <summary>
    /// Selects how the proxy values are combined.
    /// </summary>
    public enum RegisterValue
    {
        RecordHighestValue,
        RecordLowestValue,
        AccumulateValues,
        RecordLastChangedValue,
    }
    


    protected override void Init()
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

        Invoke("SetupChildTriggers", 0.2f);
    }

    void SetupChildTriggers()
    {
        foreach (var childTriggerCoord in childTriggerCoords)
        {
            Trigger childTrigger = LogicConnectionManager.Instance.triggersInScene.FirstOrDefault(trigger => trigger.gridPosition == childTriggerCoord);
            if (childTrigger != null)
            {
                _childTriggers.Add(childTrigger);
                
                // The proxy replaces the child's previous connected listener, so the child's
                // values now go only into this proxy.
                var proxyListener = gameObject.AddComponent<Listener>();
                _proxyListeners.Add(proxyListener);
                childTrigger.connectedListener = proxyListener;
                // Each change of a proxy's value calls OnTriggerUpdateReceived with the new value.
                proxyListener.OnValueChanged += OnTriggerUpdateReceived;
            }
        }   
    }


    public override  void OnTriggerUpdateReceived(float value)
    {
        if (connectedListener != null)
        {
            // With no proxies, highest stays float.MinValue and lowest stays float.MaxValue, and
            // whichever is selected is sent as is.
            float highestValue = float.MinValue;
            float lowestValue = float.MaxValue;
            float addedValue = 0f;

            // Example: proxies at 0.2, 0.7 and 0.7 give a highest of 0.7, a lowest of 0.2 and a
            // sum of 1.6.
            foreach (Listener proxy in _proxyListeners)
            {
                addedValue += proxy.ListenerValue;
                if (proxy.ListenerValue >= highestValue) highestValue = proxy.ListenerValue;
                if (proxy.ListenerValue <= lowestValue) lowestValue = proxy.ListenerValue;
            }
            
            float dataToSend = 0f;
            switch (registerValue)
            {
                case RegisterValue.RecordHighestValue:
                    dataToSend = highestValue;
                    break;

                case RegisterValue.RecordLowestValue:
                    dataToSend = lowestValue;
                    break;
                case RegisterValue.AccumulateValues:
                    dataToSend = addedValue;
                    break;
                case RegisterValue.RecordLastChangedValue:
                    // Uses the value that just arrived, either the latest proxy change or a value
                    // passed in by the triggerValue setter.
                    dataToSend = value;
                    break;
            }

            // Scaling comes after combining and nothing clamps the result. For example, a sum of
            // 1.6 with multiplier 0.5 sends 0.8.
            connectedListener.ListenerValue = dataToSend * valueMultiplier;
        }
    }
}
