/*
 * Watches whether a target's position lies inside a box given by this object's position and local
 * scale. It invokes a UnityEvent each time that inside state flips, on entry and on exit alike.
 * Checks run every frame, or, if that option is set, only when the tile manager reports settled
 * tiles. Once mode lets just the first flip fire.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class BoundsTrigger : MonoBehaviour
{
    public Transform triggerTransform;
    
    public enum TriggerType { Repeat, Once }
    public UnityEvent eventsToTrigger;
    public TriggerType triggerType;
    public bool onlyTriggerWhenTilesAreSettled;

    private bool _hasTriggeredEvents;
    private bool _prevFrameTransformWasWithinBounds;
    private Color _debugColor = new Color(1, 0.5f, 0.2f, 0.3f);

    private void Start()
    {
        // Setup waits 0.1 seconds before reading the starting state and subscribing to settle
        // reports.
        Invoke("Initialize", 0.1f);
    }

    private void Initialize()
    {
        // Seeds the comparison, so a target that is already inside at setup does not count as
        // entering.
        _prevFrameTransformWasWithinBounds = IsTransformWithinBounds();
        
        if (onlyTriggerWhenTilesAreSettled == true)
        {
            TileManager.Instance.CheckTilesAreSettled += OnCheckTilesAreSettled;
        }
    }

    private void OnCheckTilesAreSettled(bool settled)
    {
        if (settled == true)
        {
            PerformBoundsCheck();
        }
    }

    private void OnDisable()
    {
        if (onlyTriggerWhenTilesAreSettled == true)
        {
            TileManager.Instance.CheckTilesAreSettled -= OnCheckTilesAreSettled;
        }
    }

    private bool IsTransformWithinBounds()
    {
        if (triggerTransform == null) return false;

        var boundsTransform = transform;
        // The box ignores rotation and parent scale: a localScale of (2,1,2) at the origin spans
        // -1 to 1 on x and z.
        Bounds bounds = new Bounds(boundsTransform.position, boundsTransform.localScale);

        return bounds.Contains(triggerTransform.position);
    }
    
    private void Update()
    {
        if (onlyTriggerWhenTilesAreSettled == true) return;
        
        PerformBoundsCheck();
    }

    private void PerformBoundsCheck()
    {
        if (triggerType == TriggerType.Once && _hasTriggeredEvents == true) return;

        var transformWithinBounds = IsTransformWithinBounds();

        // In Repeat mode, a target that walks in and back out fires the events twice.
        if (transformWithinBounds != _prevFrameTransformWasWithinBounds)
        {
            if (triggerType == TriggerType.Once)
            {
                if (_hasTriggeredEvents == false)
                {
                    eventsToTrigger.Invoke();
                    _hasTriggeredEvents = true;
                }
            }
            else
            {
                eventsToTrigger.Invoke();
            }
        }

        // In settle mode this holds the result of the last settled check rather than the last
        // frame.
        _prevFrameTransformWasWithinBounds = transformWithinBounds;
    }

    public void DisplayDebugMessage(string s)
    {
        Debug.Log(s);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = _debugColor;

        var boundsTransform = transform;
        var pos = boundsTransform.position;
        var scale = boundsTransform.localScale;
        
        Gizmos.DrawCube(pos, scale);

        if (triggerTransform == null) return;

        var bounds = new Bounds(pos, scale);
        if (!bounds.Contains(triggerTransform.position)) return;
        
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(pos, scale * (1 + 1 * 0.01f));
    }

    private void Reset()
    {
        // An editor reset picks a random hue with saturation 0.7–1 and value 0.8–1, keeping alpha
        // at 0.3.
        _debugColor = Random.ColorHSV(0, 1f, 0.7f, 1f, 0.8f, 1f);
        _debugColor.a = 0.3f;
    }
}
