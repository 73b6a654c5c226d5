/*
 * Holds one shared instance that pairs triggers with listeners by grid coordinates. Each trigger
 * or listener registers once. The manager then looks up the first entry for its coordinates in the
 * logicConnections asset, and if the partner is already registered it links both sides. Whichever
 * side registers second makes the link, so the order of registration does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using SubjectNerd.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

public class LogicConnectionManager : MonoBehaviour
{
    public static LogicConnectionManager Instance;
    [EditScriptable] public LogicConnectionSetupScriptableObject logicConnections;
    public List<Trigger> triggersInScene;
    public List<Listener> listenersInScene;
    

    private void OnEnable()
    {
        // A second manager only logs an error and leaves the existing Instance in place.
        if (Instance != null)
        {
            Debug.LogError("There are multiple LogicConnectionManagers, this can cause problems.");
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Duplicates are ignored, so a listener is paired only on its first registration.
    /// </summary>
    public void Register(Listener listener)
    {
        if (listenersInScene.Contains(listener))
            return;
        
        listenersInScene.Add(listener);
        TryConnectPair(listener);
    }

    public void Register(Trigger trigger)
    {
        if(triggersInScene.Contains(trigger))
            return;
        
        triggersInScene.Add(trigger);
        TryConnectPair(trigger);
    }
    
    void TryConnectPair(Trigger trigger)
    {
        if (logicConnections == null)
            return;

        // Only the first entry with this trigger's coordinates is used. Later entries for the same
        // coordinates are never tried.
        var logicConnection = logicConnections.logicConnectionObjects.FirstOrDefault(connectionObject => connectionObject.triggerCoords == trigger.gridPosition);
        if (logicConnection == null)
            return;

        var matchingListener = listenersInScene.FirstOrDefault(listener => listener.gridPosition == logicConnection.listenerCoords);
        if (matchingListener == null)
            return;

        // Linking overwrites any previous partner on both sides.
        trigger.connectedListener = matchingListener;
        matchingListener.connectedTrigger = trigger;
    }
    
    
    /// <summary>
    /// This mirrors the trigger case. The listener's coordinates pick the first matching entry, and
    /// the first registered trigger at that entry's trigger coordinates becomes its partner.
    /// </summary>
    void TryConnectPair(Listener listener)
    {
        if (logicConnections == null)
            return;

        var logicConnection = logicConnections.logicConnectionObjects.FirstOrDefault(connectionObject => connectionObject.listenerCoords == listener.gridPosition);
        if (logicConnection == null)
            return;

        var matchingTrigger = triggersInScene.FirstOrDefault(trigger => trigger.gridPosition == logicConnection.triggerCoords);
        if (matchingTrigger == null)
            return;

        listener.connectedTrigger = matchingTrigger;
        matchingTrigger.connectedListener = listener;
    }
}
