/*
 * Fires Unity events as player tiles enter or leave a box taken from this object's position and
 * scale. Setup runs 0.1 s after Start and collects every PlayerTile from the tile manager. From
 * then on, each frame fires the in-bounds events when any player tile is inside and the out-bounds
 * events when none is, but only when that state changes. In Once mode, whichever event fires first
 * is the only one that ever fires.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayerBoundsTrigger : MonoBehaviour
{
    public UnityEvent eventsToTriggerWhenInBounds;
    public UnityEvent eventsToTriggerWhenOutBounds;
    Bounds _bounds;
    [SerializeField] List<Transform> _playerTiles = new List<Transform>();

    public TriggerType triggerType;
    [SerializeField] bool _hasTriggeredInBoundsEvents;
    [SerializeField] bool _hasTriggeredOutBoundsEvents;

    Color _debugColor = new Color(1f, 0.5f, 0.2f, 0.3f);

    private void Start()
    {
        Invoke("Initialize", 0.1f);
    }

    void Initialize()
    {
        var boundsTransform = transform;
        // The box ignores rotation: its centre is the world position and its size is the local
        // scale. It is captured once, so moving this object later does not move it.
        _bounds = new Bounds(boundsTransform.position, boundsTransform.localScale);
        
        // Only the player tiles present at setup are tracked.
        foreach (var playerTile in TileManager.Instance.allTiles.OfType<PlayerTile>())
        {
            _playerTiles.Add(playerTile.transform);
        }
    }
    
    
    private void Update()
    {
        // Nothing is checked before Initialize has gathered the player tiles and the box.
        if (_playerTiles.Count < 1) return;

        if (triggerType == TriggerType.Once)
        {
            if (_hasTriggeredInBoundsEvents || _hasTriggeredOutBoundsEvents)
                return;
        }

        // Example: if one of two player tiles is inside the box, the in-bounds branch runs.
        if (_playerTiles.Any(character => _bounds.Contains(character.position)))
        {
            if (_hasTriggeredInBoundsEvents)
                return;
            
            eventsToTriggerWhenInBounds.Invoke();
            _hasTriggeredInBoundsEvents = true;
            _hasTriggeredOutBoundsEvents = false;
        }
        else
        {
            if (_hasTriggeredOutBoundsEvents)
                return;
            
            eventsToTriggerWhenOutBounds.Invoke();
            _hasTriggeredOutBoundsEvents = true;
            _hasTriggeredInBoundsEvents = false;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = _debugColor;
        var boundsTransform = transform;
        var center = boundsTransform.position;
        var size = boundsTransform.localScale;

        Gizmos.DrawCube(center, size);

        // Gizmos use the live transform rather than the cached bounds. The white outline is drawn
        // while tracked tiles are inside, and drawing stops at the first tile that is outside.
        foreach (var playerTile in _playerTiles)
        {
            Bounds bounds = new Bounds(center, size);
            if (!bounds.Contains(playerTile.position))
                return;

            Gizmos.color = Color.white;
            Gizmos.DrawWireCube(center, size * 1.01f); //to prevent Z-fighting
        }
    }
    
    public void SetRandomDebugColor()
    {
        // Picks a random hue with saturation 0.7–1 and value 0.8–1, kept translucent at alpha 0.3.
        _debugColor = Random.ColorHSV(0f, 1f, 0.7f, 1f, 0.8f, 1f);
        _debugColor.a = 0.3f;
        
    }

    /// <summary>
    /// Reset runs when the component is added or reset in the editor, so each new box gets its own
    /// colour.
    /// </summary>
    private void Reset()
    {
        SetRandomDebugColor();
    }


    public enum TriggerType
    {
        Repeat = 0,
        Once = 1
    }
}
