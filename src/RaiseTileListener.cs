/*
 * Raises and lowers the tile in this listener's grid cell by following the listener value through
 * an animator float. Each frame, unless frozen, Update eases the animator value toward the
 * listener value. While that value is above a small threshold, the tile in the cell is marked
 * Raised and its children move under raiseTileBogey; when it falls back, the children return and
 * the tile state is restored. ValueChanged freezes the animation when the tile, or a portal's
 * linked tile, is on the current path, and the next settled report unfreezes it. The same pass
 * also drives a sound parameter, a renderer tint and a particle burst when the tile is fully
 * lowered.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

public class RaiseTileListener : Listener
{
    public Animator raiseTileAnimator;

    /// <summary>
    /// The hash of the animator parameter, computed once and shared by all instances.
    /// </summary>
    private static readonly int RaiseTileAnimatorFloat = Animator.StringToHash("RaiseTile");

    public Transform raiseTileBogey;
    private readonly List<TileChildData> _tileChildData = new List<TileChildData>();

    [HideInInspector] public float animationValue;
    
    
    [Space]
    public List<MeshRenderer> renderersToChangeTintOf = new List<MeshRenderer>();
    [Range(0.0001f,0.25f)]
    public float tintChangeThreshold = 0.05f;
    public float tintChangeSpeedInSeconds = 0.25f;
    public bool invertValue = true;

    private float _prevValue;
    private const float ANIMATION_THRESHOLD = 0.005f;

    /// <summary>
    /// While this is true, Update skips all animation, tint, sound and particle work.
    /// </summary>
    private bool _raiseTileOnceSettled;
    
    [Space]
    public StudioEventEmitter raiseTileSfx;

    [Space]
    public ParticleSystem tileLoweredParticleSystem;

    private Tile _tileOnListener;
    private Tile.TileState _initialTileState;
    bool _tileHasReachedExtremes;
    private float _prevTintValue;

    protected override void Init()
    {
        base.Init();
        
        TileManager.Instance.CheckTilesAreSettled += OnTilesAreSettled;

        // Snaps the animator straight to the current value with no easing.
        HandleTileAnimation(false);
    }

    private void Update()
    {
        if (_raiseTileOnceSettled)
            return;
        
        HandleTileAnimation();
    }

    private void HandleTileAnimation(bool doLerp = true)
    {
        float newValue = ListenerValue;

        // With invertValue false the value is flipped to 1 - value. With invertValue true it is
        // used unchanged.
        if (!invertValue)
            newValue = 1 - ListenerValue;

        // During the first second after the level loads, the reference value tracks the current
        // one, so no sound trigger fires then.
        if (Time.timeSinceLevelLoad < 1)
        {
            _prevValue = newValue;
        }

        //if big change from prev value -> trigger tile SFX (this avoids the immense amount of SFX calls from gameplay tuning)
        if (Mathf.Abs(_prevValue - newValue) > ANIMATION_THRESHOLD)
        {
            raiseTileSfx.SetParameter("Trigger", 1); //change parameter, to prevent Audio Mixer overflow    
            // The reference only moves on a change of more than 0.005. Slow drift therefore builds
            // up and fires one trigger once it passes the threshold.
            _prevValue = newValue;
        }
        else
        {
            raiseTileSfx.SetParameter("Trigger", 0);
        }

        float currentControllerValue = raiseTileAnimator.GetFloat(RaiseTileAnimatorFloat);
        // Each frame covers a fraction deltaTime/0.05 of the gap. At 60 fps that is about a third;
        // at 20 fps or slower it jumps straight to the target.
        animationValue = doLerp ? Mathf.Lerp(currentControllerValue, newValue, Time.deltaTime / 0.05f) : newValue;
        
        HandleRendererTint(animationValue);

        if (animationValue > ANIMATION_THRESHOLD)
        {
            // Tiles are matched by the centre of their cell, so cell (2,3) matches a tile at (2.5,
            // 0, 3.5).
            Vector3 coords = new Vector3(gridPosition.x + 0.5f, 0, gridPosition.y + 0.5f);
            _tileOnListener = TileManager.Instance.allTiles.FirstOrDefault(tile => tile.gridPosition == coords);

            // A tile on the current path is left alone, and the rest of this frame is skipped,
            // including the animator update.
            if (PathManager.Instance.pathObject.path.Contains(_tileOnListener))
                return;

            if (_tileOnListener != null)
            {
                _tileOnListener.tileState = Tile.TileState.Raised;

                // Children still under the tile are recorded with their original parent and local
                // pose. Once moved to the bogey they are no longer the tile's children, so they
                // are not recorded again.
                for (int i = 0; i < _tileOnListener.transform.childCount; i++)
                {
                    var child = _tileOnListener.transform.GetChild(i);
                    _tileChildData.Add(new TileChildData(child));
                }

                // Each child keeps the local pose it had under the tile, now relative to the
                // bogey, so it follows the bogey's animation.
                foreach (var tileChild in _tileChildData)
                {
                    tileChild.transform.parent = raiseTileBogey;
                    tileChild.RestoreTransform(false);
                }
            }
        }
        else
        {
            if (_tileOnListener != null)
            {
                foreach (var tileChild in _tileChildData)
                {
                    // Lowering sends every recorded child back to its original parent and pose.
                    tileChild.RestoreTransform(true);
                }

                // The tile returns to its initial state. A tile with a LockedTileInteractable
                // instead becomes Movable if it is unlocked and Immovable if it is not.
                _tileOnListener.tileState = _tileOnListener.initialTileState;
                
                var lockedTileInteractable = _tileOnListener.GetComponent<LockedTileInteractable>();
                if (lockedTileInteractable != null)
                {
                    _tileOnListener.tileState = lockedTileInteractable.tileIsUnlocked ? Tile.TileState.Movable : Tile.TileState.Immovable;
                }
                
                _tileOnListener = null;
                _tileChildData.Clear();
            }

            // Values at or below 0.005 are written to the animator as exactly 0.
            animationValue = 0;
        }

        raiseTileAnimator.SetFloat(RaiseTileAnimatorFloat, animationValue);

        // The particle burst plays once each time the value reaches exactly 0, and is re-armed as
        // soon as the value leaves 0.
        if (animationValue == 0 && !_tileHasReachedExtremes)
        {
            tileLoweredParticleSystem.Play();
            _tileHasReachedExtremes = true;
        }
        else if(animationValue != 0 && _tileHasReachedExtremes)
        {
            _tileHasReachedExtremes = false;
        }
    }

    private void HandleRendererTint(float value)
    {
        // The tint eases toward 1 above tintChangeThreshold and toward 0 otherwise, covering
        // deltaTime/tintChangeSpeedInSeconds of the gap per frame. With 0.25 s at 60 fps, that is
        // about 7% per frame.
        _prevTintValue = Mathf.Lerp(_prevTintValue, value > tintChangeThreshold ? 1 : 0, Time.deltaTime / tintChangeSpeedInSeconds);
        
        foreach (var meshrenderer in renderersToChangeTintOf)
        {
            // Reading .material gives each renderer its own material instance, so the float
            // changes only these renderers.
            meshrenderer.material.SetFloat("_Howmuchistileraised", _prevTintValue);
        }
    }

    void OnTilesAreSettled(bool tilesAreSettled)
    {
        if (!tilesAreSettled)
            return;

        // Only a settled report clears the freeze; a report where tiles are not settled leaves it
        // in place.
        if (_raiseTileOnceSettled)
        {
            _raiseTileOnceSettled = false;
        }
    }
    
    public override void ValueChanged(float newValue)
    {
        // Each new value first unfreezes. It freezes again if the tile in this cell is on the
        // path, or if that tile is a portal whose previous or next tile is on the path. If there
        // is no tile, or the tile is off the path and not a portal, the animation keeps running.
        _raiseTileOnceSettled = false;
        Vector3 coords = new Vector3(gridPosition.x + 0.5f, 0, gridPosition.y + 0.5f);
        Tile tileOnPath = TileManager.Instance.allTiles.FirstOrDefault(tile => tile.gridPosition == coords);

        if (tileOnPath == null)
            return;
        
        if (PathManager.Instance.pathObject.path.Contains(tileOnPath))
        {
            _raiseTileOnceSettled = true;
            return;
        }

        if (!(tileOnPath is PortalTile portal))
            return;
        
        if (PathManager.Instance.pathObject.path.Contains(portal.previousTileOnPath) || PathManager.Instance.pathObject.path.Contains(portal.nextTileOnPath))
        {
            _raiseTileOnceSettled = true;
            return;
        }
    }
    
   
    void OnDrawGizmos()
    {
       
    }
    
    /// <summary>
    /// Records a child transform's parent and local pose when constructed, so both can be put back
    /// later.
    /// </summary>
    private class TileChildData
    {
        public readonly Transform transform;
        private Transform _originalParent;
        private Vector3 _originalPosition;
        private Vector3 _originalScale;
        private Quaternion _originalRotation;

        public TileChildData(Transform t)
        {
            transform = t;
            RecordTransform();
        }

        /// <summary>
        /// With restoreParent false, only the local pose is reapplied, under whatever parent the
        /// transform has now.
        /// </summary>
        public void RestoreTransform(bool restoreParent)
        {
            if (restoreParent)
                transform.parent = _originalParent;
            transform.localPosition = _originalPosition;
            transform.localScale = _originalScale;
            transform.localRotation = _originalRotation;
        }

        void RecordTransform()
        {
            _originalParent = transform.parent;
            _originalPosition = transform.localPosition;
            _originalScale = transform.localScale;
            _originalRotation = transform.localRotation;
        }
    }
}
