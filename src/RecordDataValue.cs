/*
 * Writes a value under a fixed key in the shared SaveDataManager, then fires inspector-assigned
 * events. When a usable tile exists, each write also stores a true flag under a key built from the
 * current scene string, the tile's initial coordinates and the blackboard key. Start reads that
 * flag back on load and replays the events, so the tile comes back in its triggered state. Start
 * caches the manager, so it must run before any write.
 */
using UnityEngine;
using UnityEngine.Events;

public class RecordDataValue : MonoBehaviour {

    public string blackboardKey;
    public bool additive;
    /// <summary>
    /// Switched off in Start when no tile is found or the tile is a ghost tile, so such objects
    /// never write or replay the flag.
    /// </summary>
    public bool saveSceneEvent = true;
    public Tile tileForSceneEvent;
    public UnityEvent eventsToTriggerWhenValueAdded; // eg, if the carrot value is added and if this event has been set to record events, a tile can react to that

    private SaveDataManager _blackboard;
    public bool hasBeenTriggered = false;
    
    private void Start() {
        _blackboard = SaveDataManager.Instance;
        // Falls back to a Tile on the same GameObject when none was assigned.
        if ( tileForSceneEvent == null ) {
            tileForSceneEvent = GetComponent<Tile>();
        }

        if ( tileForSceneEvent == null ) {
            if ( saveSceneEvent ) {
                Debug.Log("Scene event will not be recorded, as there's no tile specified in component.", gameObject);
                saveSceneEvent = false;
            }
            
            return;
        }

        if ( tileForSceneEvent.isGhostTile) { // ghost tiles -  don't want to save these
            saveSceneEvent = false;
            return;
        }

        string sceneKey = _blackboard.CurrentSceneDataString();
        // Example: scene string "A", coordinates printing as "(2, 3)" and key "carrot" give "A(2,
        // 3)_carrot"; all three write methods build the same key, so writes and this check meet.
        string sceneTileKey = sceneKey + tileForSceneEvent.initialCoordinates.ToString() + "_" + blackboardKey;
        
        // A missing flag and a stored false both leave the events unfired.
        if ( _blackboard.CheckSavedBool(sceneTileKey) != null ) {
            if ( _blackboard.CheckSavedBool(sceneTileKey) == true ) {
                eventsToTriggerWhenValueAdded?.Invoke();
                hasBeenTriggered = true;
            }
        }
    }

    public void AddValueToBlackboard( int value ) {
        if ( _blackboard == null ) {
            Debug.LogWarning("No blackboard present in scene somehow");
        }
        
        // The value is written before the events fire, so listeners reading the blackboard see the
        // new value.
        _blackboard.AddValue(blackboardKey, value, additive);

        if ( saveSceneEvent && tileForSceneEvent != null) {
            string sceneKey = _blackboard.CurrentSceneDataString();
            string sceneTileKey = sceneKey + tileForSceneEvent.initialCoordinates.ToString() + "_" + blackboardKey;
            _blackboard.AddValue(sceneTileKey, true);
        }

        eventsToTriggerWhenValueAdded?.Invoke();
        hasBeenTriggered = true;
    }

    public void AddValueToBlackboard( bool value ) {
        // No additive flag is passed for bools, unlike the int overload.
        _blackboard.AddValue(blackboardKey, value);
        
        if ( saveSceneEvent && tileForSceneEvent != null) {
            string sceneKey = _blackboard.CurrentSceneDataString();
            string sceneTileKey = sceneKey + tileForSceneEvent.initialCoordinates.ToString() + "_" + blackboardKey;
            _blackboard.AddValue(sceneTileKey, true);
        }
        
        eventsToTriggerWhenValueAdded?.Invoke();
        hasBeenTriggered = true;
    }

    public void AddValueToBlackboard(string value)
    {
        _blackboard.AddValue(blackboardKey, value, additive: false);
        
        if ( saveSceneEvent && tileForSceneEvent != null) {
            string sceneKey = _blackboard.CurrentSceneDataString();
            string sceneTileKey = sceneKey + tileForSceneEvent.initialCoordinates.ToString() + "_" + blackboardKey;
            _blackboard.AddValue(sceneTileKey, true);
        }
        
        eventsToTriggerWhenValueAdded?.Invoke();
        hasBeenTriggered = true;
    }

    public void DebugLog( string message ) {
        Debug.Log(message, this);
    }
}
