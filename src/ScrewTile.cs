/*
 * A screw animation driven by the player's scroll input while a path moves, which settles on its
 * own when idle. When a path is generated, the tile takes a scroll direction of +1 or -1 from a
 * diagonal neighbour on the path, as long as an orthogonal neighbour is on it too. During
 * movement, scroll changes move animValue between 0 and 1. When idle, values above 0.85 or below
 * 0.15 ease to that end and then trigger one tile refresh. Each value poses the animation and is
 * passed to the trigger.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ScrewTile : TriggerTile
{
    // When set to true the animValue will change in the opposite direction the player is moving
    public bool invertScrewDirection = false;

    // 0 = 0%, 1 = 100%
    [Range(0f, 1f)]
    public float animValue;
    public Animation anim;
    
    private GameStateManager _manager;
    private const float ScrewLimitJitterValue = 0.01f;
    
    private float _initialScrollDirection;
    private float _previousScrollValue;
    private const float AutoScrewSpeed = 5f;
    private bool _hasRefreshedTiles;

    [Range(0f, 10f)] public float scrollValueSpeed = 1f;

    private void Start()
    {
        _manager = InteractionManager.Instance as GameStateManager;

        // Only a real tile registered with the tile manager listens for new paths, and only when
        // the interaction manager is a GameStateManager.
        if (isGhostTile == false && TileManager.Instance.allTiles.Contains(this) && _manager != null)
        {
            _manager.OnPathHasBeenGenerated += ValidateTileBeingScrewed;
        }
        
        SetAnimationParams(animValue);
    }

    // Update is called once per frame
    private void Update()
    {
        if (_manager.movementState == InteractionManager.InteractionState.idle)
        {
            HandleScrewIdleState();
            return;
        }
        
        if (Mathf.Abs(_initialScrollDirection) > 0)
        {
            UpdateAnimation();
        }
    }

    private void HandleScrewIdleState()
    {
        if (animValue > 0.85f)
        {
            // The value snaps once the gap is under a tenth of the frame time, about 0.0017 at 60
            // fps. _hasRefreshedTiles limits the refresh to one per idle period.
            if (Math.Abs(animValue - 1f) < Time.deltaTime * 0.1f && _hasRefreshedTiles == false)
            {
                animValue = 1f;
                TileManager.Instance.RefreshTiles(true);
                _hasRefreshedTiles = true;
            }
            else
            {
                animValue = Mathf.Lerp(animValue, 1f, Time.deltaTime * AutoScrewSpeed);
            }
        }
        else if (animValue < 0.15f)
        {
            if (Math.Abs(animValue) < Time.deltaTime * 0.1f && _hasRefreshedTiles == false)
            {
                animValue = 0;
                TileManager.Instance.RefreshTiles(true);
                _hasRefreshedTiles = true;
            }
            else
            {
                animValue = Mathf.Lerp(animValue, 0, Time.deltaTime * AutoScrewSpeed);
            }
        }
        
        // Values between 0.15 and 0.85 stay where they are, but are still sent on every idle
        // frame.
        SetAnimationParams(animValue);
        trigger.OnTriggerUpdateReceived(animValue);
    }

    private void UpdateAnimation()
    {
        _hasRefreshedTiles = false;
        
        // Scroll is measured against the previous frame: going from 0.2 to 0.5 at speed 1 adds 0.3
        // to animValue, or -0.3 when inverted.
        var currentScrollValue = _manager.GetScrollValue() * _initialScrollDirection;
        var delta = currentScrollValue - _previousScrollValue;
        var inversionValue = invertScrewDirection ? -1 : 1;
        delta *= scrollValueSpeed * inversionValue;

        _previousScrollValue = currentScrollValue;
        //Don't add any NaN.
        var tempAnimValue = float.IsNaN(animValue + delta) ? animValue : animValue + delta;

        // Overshoot lands just inside the ends, at 0.99 or 0.01, and the idle easing then finishes
        // the move and refreshes the tiles.
        if (tempAnimValue > 1)
        {
            tempAnimValue = 0.99f;
        }
        else if (tempAnimValue < 0)
        {
            tempAnimValue = ScrewLimitJitterValue;
        }

        animValue = Mathf.Clamp01(tempAnimValue);
        
        SetAnimationParams(animValue);
        trigger.OnTriggerUpdateReceived(animValue);
    }

    private void ValidateTileBeingScrewed(PathManager.PathObject pathObject)
    {
        if (isGhostTile == true) return;

        bool UpdateOrtho()
        {
            bool inPath = false;

            var neighbourTiles = GetOrthogonalNeighbourTiles();
            var neighboursInPath = neighbourTiles.Where(neighbourTile => pathObject.path.Contains(neighbourTile.tile));

            foreach (var orthTile in neighboursInPath)
            {
                inPath = true;
            }

            return inPath;
        }

        var inPath = UpdateOrtho();
        
        if (inPath == true)
        {
            // Diagonals are checked in the order (1,0,1), (-1,0,1), (-1,0,-1), (1,0,-1). The first
            // one on the path sets the direction and ends the search; if none is on the path, the
            // direction stays 0.
            var neighbourTiles = GetDiagonalNeighbourTiles();
            foreach (var diagTile in neighbourTiles)
            {
                var tile = diagTile.tile;
                var idx = pathObject.path.IndexOf(tile);
                if (!pathObject.path.Contains(tile))
                    _initialScrollDirection = 0f;
                else {
                    var currentDir = tile.movementDirection;

                    // A diagonal at (1,0,1) moving +z, or at (-1,0,-1) moving +x, gives +1; moving
                    // -z or -x respectively gives -1.
                    _initialScrollDirection = (
                        (diagTile.direction.x > 0 && currentDir.z > 0) ||
                        (diagTile.direction.x < 0 && currentDir.z < 0) ||
                        (diagTile.direction.z < 0 && currentDir.x > 0) || 
                        (diagTile.direction.z > 0 && currentDir.x < 0) ) ? 1 : -1;
                    
                    return;
                }
            }
        }
    }
    

    public override void RefreshData()
    {
        base.RefreshData();
        // Cleared so the next path starts with no direction and measures scroll from zero.
        _initialScrollDirection = 0;
        _previousScrollValue = 0;
    }

    private void SetAnimationParams(float value)
    {
        // The value is used directly as clip time in seconds, and speed 0 holds that pose.
        AnimationClip clip = anim.clip;
        anim[clip.name].time = value;
        anim[clip.name].speed = 0;
        anim.Play(clip.name);
    }
}
