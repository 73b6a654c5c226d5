/*
 * Acts as a pressure plate. Each frame it looks for a player or player reflection tile whose
 * position lies in a cube of side boundsSize centred here. It invokes trigger_ON once on entry and
 * trigger_OFF once on exit, and _hasTriggeredEvents keeps the two strictly alternating. An
 * inactive reflection standing on the plate counts as leaving it. SetPressurePlateValue separately
 * drives an optional Animator and the base trigger update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ButtonTrigger : Trigger
{
    [Range(0.1f, 5f)]
    public float boundsSize = 1;
    
    public UnityEvent trigger_ON;
    public UnityEvent trigger_OFF;

    private bool _hasTriggeredEvents;
    private Animator _animator;
    private List<Tile> _playerTiles = new List<Tile>();
    private Color _debugColor = new Color(1, 0.5f, 0.2f, 0.3f);
    /// <summary>
    /// Hashed once, so the parameter is set by id instead of by string on each call.
    /// </summary>
    private static readonly int ANIMATOR_BUTTON_DOWN_PARAMETER = Animator.StringToHash("ButtonDown");

    void Start()
    {
        _animator = GetComponent<Animator>();
        // Players are gathered once at start; tiles added to the manager later are not tracked.
        GatherPlayers();
    }
    
    void Update()
    {
        if (_playerTiles.Count < 1) return;

        var boundsTransform = transform;
        // With boundsSize 1 the cube is a unit cube, so a player counts as on the plate within 0.5
        // of the centre on each axis.
        Bounds groundBounds = new Bounds(boundsTransform.position, Vector3.one * boundsSize);
        // The first player inside decides, inactive reflections last, so an inactive reflection
        // releases the button only when no other player is inside.
        var playerTile = _playerTiles.OrderBy(player => player is PlayerReflectionTile reflection && !reflection.reflectionIsActive)
            .FirstOrDefault(player => groundBounds.Contains(player.transform.position));

        if (playerTile != null)
        {
            if (playerTile is PlayerReflectionTile reflection && !reflection.reflectionIsActive)
            {
                TryButtonExit();
                return;
            }

            TryButtonEnter();
            return;
        }
            
        TryButtonExit();
    }

    private void TryButtonEnter()
    {
        // This guard makes entry fire once per press rather than on every frame a player stands
        // here.
        if (_hasTriggeredEvents == true) return; 
        
        trigger_ON.Invoke();
        _hasTriggeredEvents = true;
    }
    
    private void TryButtonExit()
    {
        if (_hasTriggeredEvents == false) return;
        
        trigger_OFF.Invoke();
        _hasTriggeredEvents = false;
    }
    
    public void SetPressurePlateValue(float value)
    {
        // The Animator is optional; without one, only the trigger value is forwarded.
        if (_animator != null) {
            _animator.SetFloat(ANIMATOR_BUTTON_DOWN_PARAMETER, value);
        }
        
        OnTriggerUpdateReceived(value);
    }
    
    private void GatherPlayers()
    {
        var playerTiles = TileManager.Instance.allTiles.Where(tile => tile is PlayerTile || tile is PlayerReflectionTile);
        foreach (var playerTile in playerTiles)
        {
            _playerTiles.Add(playerTile);
        }
    }
    
    private void OnDrawGizmos()
    {
        Gizmos.color = _debugColor;
        Gizmos.DrawCube(transform.position, Vector3.one * boundsSize);
        
        if (_playerTiles.Count < 1) return;
        Bounds groundBounds = new Bounds(transform.position, Vector3.one * boundsSize);
        // The gizmo check ignores the reflection rule, so an inactive reflection still shows the
        // outline.
        var foundPlayerInsideBounds = _playerTiles.FirstOrDefault(player => groundBounds.Contains(player.transform.position));
        if (foundPlayerInsideBounds == null) return;
        
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(transform.position, Vector3.one * (boundsSize * (1 + 1 * 0.01f)));
    }
}
