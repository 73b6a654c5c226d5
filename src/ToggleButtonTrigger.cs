/*
 * Pairs toggle buttons, A with B and C with D, and drives their Trigger outputs from where player
 * and reflection tiles stand. Only A and C run the per-frame logic: each one tests its own and its
 * partner's bounds, then HandleToggleStates sends on/off values to both buttons' outputs and
 * animators. The last values sent are stored, so when neither button is occupied the previous
 * state is re-sent. B and D react only through calls from their partner.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ToggleButtonTrigger : Trigger {

    public enum ToggleId {
        A, B, C, D
    }
    
    /// <summary>
    /// Both: both buttons occupied; A: only this driving button; B: only the partner. Each name
    /// describes occupancy, not a ToggleId.
    /// </summary>
    private enum TriggerState {
        Both, None, A, B
    }
    
    private static readonly int ANIMATOR_BUTTON_DOWN_PARAMETER = Animator.StringToHash("ButtonDown");
    
    /// <summary>
    /// Edge length of the cube, centred on the button, that a player tile's position must fall
    /// inside.
    /// </summary>
    [Range(0.1f, 5f)] public float boundsSize = 0.85f;
    public ToggleId toggleId = ToggleId.A;

    /// <summary>
    /// Serialized, but FindPairedButton in Start overwrites it.
    /// </summary>
    [SerializeField] private ToggleButtonTrigger _pairedToggle;

    private Animator _animator;

    private readonly List<Tile> _playerTiles = new List<Tile>();

    private readonly Color _debugColor = new Color(1f, 0.5f, 0.2f, 0.3f);
    
    /// <summary>
    /// The last value (0 or 1) sent to this button and to its partner; the None state replays them.
    /// </summary>
    private int _prevToggleValue;
    private int _prevPairedToggleValue;
    
    private void Start() {
        _animator = GetComponent<Animator>();
        // B and D begin with their button-down animation at 1.
        if (toggleId is ToggleId.B or ToggleId.D) {
            _prevToggleValue = 0;
            _prevPairedToggleValue = 1;
            SetAnimationValue(1f);
        }

        GatherPlayers();
        FindPairedButton();
    }

    private void Update() {
        // Only A and C drive a pair, and they rely on the partner found in Start; with no player
        // tiles nothing runs.
        if (_playerTiles.Count < 1 || toggleId is ToggleId.B or ToggleId.D)
            return;

        var a = CheckButtonTriggerState();
        var b = _pairedToggle.CheckButtonTriggerState();
        
        if (a && b) {
            HandleToggleStates(TriggerState.Both);
        } else if (!a && !b) {
            HandleToggleStates(TriggerState.None);
        } else if (a) {
            HandleToggleStates(TriggerState.A);
        } else {
            HandleToggleStates(TriggerState.B);
        }
    }

    private void HandleToggleStates(TriggerState triggerState) {
        // Example: with A held, the stored values are (1,0); when a player also steps on B, self
        // is sent 0 and the partner 1, and the stored values become (1,1). After that, further
        // Both frames send only the partner's 1.
        switch (triggerState) {
            case TriggerState.Both:
                // Only update trigger objects if one of the two buttons just got released or stepped onto
                if (_prevToggleValue == 1 && _prevPairedToggleValue == 0) {
                    OnTriggerUpdateReceived(0f); // Turn self off
                } else if (_prevToggleValue == 0 && _prevPairedToggleValue == 1) {
                    OnTriggerUpdateReceived(1f); // Turn button on
                }
                
                // Always turn other button on
                _pairedToggle.OnTriggerUpdateReceived(1f);
                
                // Set both buttons to down animations
                SetAnimationValue(1f);
                _pairedToggle.SetAnimationValue(1f);
                
                _prevToggleValue = 1;
                _prevPairedToggleValue = 1;
                
                break;
            case TriggerState.None:
                // Maintain state when neither buttons are pressed
                OnTriggerUpdateReceived(_prevToggleValue);
                _pairedToggle.OnTriggerUpdateReceived(_prevPairedToggleValue);
                break;
            case TriggerState.A:
                OnTriggerUpdateReceived(1f); // Turn self on
                _pairedToggle.OnTriggerUpdateReceived(0f); // Turn other button off
                
                SetAnimationValue(1f);
                _pairedToggle.SetAnimationValue(0f);
                
                _prevToggleValue = 1;
                _prevPairedToggleValue = 0;
                break;
            case TriggerState.B:
                OnTriggerUpdateReceived(0f); // Turn self off
                _pairedToggle.OnTriggerUpdateReceived(1f); // Turn other button on
                
                SetAnimationValue(0f);
                _pairedToggle.SetAnimationValue(1f);

                _prevToggleValue = 0;
                _prevPairedToggleValue = 1;
                break;
        }
    }

    /// <summary>
    /// True when any gathered player tile's position lies inside this button's cube.
    /// </summary>
    private bool CheckButtonTriggerState() {
        var bounds = new Bounds(transform.position, Vector3.one * boundsSize);
        return _playerTiles.FirstOrDefault(player => bounds.Contains(player.transform.position)) != null;
    }

    /// <summary>
    /// Public so the driving partner can set this button's animation; it does nothing if there is
    /// no Animator.
    /// </summary>
    public void SetAnimationValue(float value) {
        if (_animator != null) {
            _animator.SetFloat(ANIMATOR_BUTTON_DOWN_PARAMETER, value);
        }
    }
    
    private void GatherPlayers() {
        // Player and reflection tiles are collected once in Start; tiles added later are not
        // tested.
        foreach (var playerTile in TileManager.Instance.allTiles.Where(tile => tile is PlayerTile or PlayerReflectionTile)) {
            _playerTiles.Add(playerTile);
        }
    }

    private void FindPairedButton() {
        // Maps A↔B and C↔D.
        var idToLookFor = ToggleId.A;
        switch (toggleId) {
            case ToggleId.A:
                idToLookFor = ToggleId.B;
                break;
            case ToggleId.B:
                idToLookFor = ToggleId.A;
                break;
            case ToggleId.C:
                idToLookFor = ToggleId.D;
                break;
            case ToggleId.D:
                idToLookFor = ToggleId.C;
                break;
        }
        
        // Takes the first immovable tile whose ToggleButtonTrigger has the partner id, or null if
        // there is none.
        _pairedToggle = TileManager.Instance.immovableTiles.Select(immovable => immovable.GetComponent<ToggleButtonTrigger>())
            .FirstOrDefault(trigger => trigger != null && trigger.toggleId == idToLookFor);
    }

    private void OnDrawGizmos() {
        Gizmos.color = _debugColor;
        Gizmos.DrawCube(transform.position, Vector3.one * boundsSize);

        if (_playerTiles.Count < 1)
            return;
        
        var bounds = new Bounds(transform.position, Vector3.one * boundsSize);
        var playerTileInButton = _playerTiles.FirstOrDefault(player => bounds.Contains(player.transform.position));
        if (playerTileInButton != null) {
            Gizmos.color = Color.white;
            // Drawn 1% larger so the white outline sits just outside the filled cube while a
            // player tile is inside.
            Gizmos.DrawWireCube(transform.position, Vector3.one * (boundsSize * 1.01f));
        }
    }
}
