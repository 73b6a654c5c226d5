/*
 * Drives the puzzle's tile cursor. After a delayed setup it caches the tile manager, the game
 * state manager, the input actions and a list of tiles that can be cycled through. Each frame it
 * picks the selected tile, moves the selector object onto it, and feeds the animator and the
 * selector material. With a gamepad and settled tiles, the shoulder buttons cycle through the
 * interactable list and the selector eases toward the tile; otherwise it snaps onto the tile.
 * SwitchToNeighbourTile lets other code step the selection by a direction, and Update does nothing
 * until Initialize has run.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using RuntimeManager = FMODUnity.RuntimeManager;

public class TileSelector : MonoBehaviour {
    
    /// <summary>
    /// Shader property IDs are resolved once, so the per-frame material reads and writes skip
    /// string lookups.
    /// </summary>
    private static readonly int RotationVisualStrengthShaderParam = Shader.PropertyToID("_RotationVisualStrength");
    private static readonly int RotationAngleShaderParam = Shader.PropertyToID("_RotationAngle");

    /// <summary>
    /// Set by the first instance to run Start; any later instance logs an error and leaves it
    /// unchanged.
    /// </summary>
    public static TileSelector Instance;

    /// <summary>
    /// Divides Time.deltaTime to give the Lerp factor. At 60 fps with 0.125 the selector closes
    /// about 13% of the remaining gap each frame.
    /// </summary>
    [Range(0f, 1f)] public float snapToTileTime = 0.125f;
    /// <summary>
    /// Compared with the difference between the absolute x and z of the normalized direction; a
    /// difference below this value counts as diagonal input.
    /// </summary>
    [Range(0f, 1f)] public float diagonalMovementThreshold = 0.5f;
    /// <summary>
    /// A value of zero means no start tile is set, and the first PlayerTile is used instead, so
    /// cell (0,0) cannot be chosen through this field.
    /// </summary>
    public Vector2Int startCoords;
    public Tile selectedTile;

    public MeshRenderer tileSelectorRenderer;
    public Animator tileSelectorAnimator;

    private TileManager _tileManager;

    /// <summary>
    /// Initialize appends to this list with AddRange, so entries set in the inspector come before
    /// the gathered ones.
    /// </summary>
    [SerializeField] private List<Tile> _interactableTiles;

    [EventRef] public string grabSfx;
    [EventRef] public string releaseSfx;
    
    private UnityEngine.InputSystem.PlayerInput _playerInput;
    
    private UnityEngine.InputSystem.InputAction _shoulderLeftAction;
    private UnityEngine.InputSystem.InputAction _shoulderRightAction;
    private UnityEngine.InputSystem.InputAction _interactAction;
    private UnityEngine.InputSystem.InputAction _movementDelta;

    private GameStateManager _gameStateManager;
    private bool _initialized = false;

    /// <summary>
    /// Holds last frame's interact state; Update reads it before overwriting it, so the pair gives
    /// press and release edges.
    /// </summary>
    private bool _isDragging = false;
    
    private void Start() {
        if (Instance != null) {
            Debug.LogError("There are multiple instances of TileSelector");
            return;
        }
        Instance = this;
        
        // Initialize reads other components' Instance fields, so it runs 0.1 s later instead of
        // here; until then Update returns at its first check.
        Invoke(nameof(Initialize), 0.1f);
    }

    private void Initialize() {
        _tileManager = TileManager.Instance;
        _gameStateManager = InteractionManager.Instance as GameStateManager;
        
        // If startCoords is nonzero, the tile at that grid position is used; otherwise First picks
        // the first PlayerTile and throws if there is none.
        selectedTile = startCoords != Vector2Int.zero ? _tileManager.GetTileAtGridPosition(startCoords) : _tileManager.allTiles.First(tile => tile is PlayerTile);

        // Gathers tiles with an Interactable plus the player and reflection tiles;
        // IterateThroughInteractableTiles filters out grid limits and disabled interactables every
        // frame.
        _interactableTiles.AddRange(_tileManager.allTiles.Where(tile => tile.GetComponent<Interactable>() != null || tile is PlayerTile || tile is PlayerReflectionTile));
        
        _playerInput = InputManager.Instance.playerInput;
        
        _shoulderLeftAction = _playerInput.actions.FindAction("ShoulderLeft");
        _shoulderRightAction = _playerInput.actions.FindAction("ShoulderRight");
        _interactAction = _playerInput.actions.FindAction("PuzzleInteract");
        _movementDelta = _playerInput.actions.FindAction("MovementDelta");

        _initialized = true;
    }

    private void Update() {
        if (!_initialized) return;
        
        // A start tile from the game state manager overrides the selection on every frame,
        // including any choice made by gamepad cycling.
        if (_gameStateManager != null && _gameStateManager.StartTile != null)
            selectedTile = _gameStateManager.StartTile;

        if (selectedTile == null) return;
            
        // Passed to the animator's "Hidden" flag: hidden while interaction is not allowed, unless
        // a branch below changes it.
        var repositionSelectorVisual = !InputManager.Instance.AllowInteract;
        
        // This is the previous frame's interact state; a difference from the new one marks a grab
        // or release this frame.
        var hasInteractDown = _isDragging;
        _isDragging = _interactAction.IsPressed();
        
        var hasInteractable = selectedTile.GetComponent<Interactable>() != null;
        
        var isUsingGamepad = _playerInput.currentControlScheme == "Gamepad";
        // Non-gamepad input always takes the else branch below, where this value is replaced by
        // cursorOverUI.
        if (!isUsingGamepad)
            repositionSelectorVisual = true;

        var tilePosition = transform.position;
        // Captured before any cycling, so on the frame a new tile is picked the Lerp still aims at
        // the old tile and retargets next frame.
        var selectedTilePosition = selectedTile.tileTransform.position;

        // Easing only happens with a gamepad and settled tiles; in every other case the selector
        // snaps to the tile and is hidden only while the cursor is over UI.
        if (_tileManager.TilesAreSettled && isUsingGamepad) {
            selectedTile = IterateThroughInteractableTiles();
            
            transform.position = Vector3.Lerp(tilePosition, selectedTilePosition, Time.deltaTime / snapToTileTime);
        } else {
            repositionSelectorVisual = InputManager.Instance.cursorOverUI;
            transform.position = selectedTilePosition;
        }

        // Plays grab on press and release on let-go, and only for the three movable tile states;
        // other states stay silent.
        if (hasInteractDown != _isDragging && InputManager.Instance.AllowInteract) {
            switch (selectedTile.tileState) {
                case Tile.TileState.Movable:
                case Tile.TileState.CanMoveOnXAxis:
                case Tile.TileState.CanMoveOnZAxis:
                    RuntimeManager.PlayOneShot(_isDragging ? grabSfx : releaseSfx, selectedTilePosition);
                    break;
            }
        }

        // The first argument drives "Hidden", so true hides the selector.
        UpdateAnimator(repositionSelectorVisual, hasInteractable, _isDragging);
        UpdateTileSelectorRotationShaderParams();
    }

    private void UpdateAnimator(bool hideSelector, bool hasInteractable, bool isDragging) {
        tileSelectorAnimator.SetBool("Hidden", hideSelector);
        tileSelectorAnimator.SetBool("Interactable", hasInteractable);
        tileSelectorAnimator.SetBool("Dragging", isDragging);
    }

    /// <summary>
    /// Iterate through all tiles in the scene that are interactable via shoulder button vitrual axes.
    /// If there are no interactable tiles in the scene, this will do nothing.
    /// </summary>
    private Tile IterateThroughInteractableTiles() {
        // Starts from the current selection, which is returned unchanged when no shoulder button
        // was pressed.
        var newSelectedTile = selectedTile;

        // With zero or one gathered tile there is nothing to cycle through.
        if (_interactableTiles.Count <= 1)
            return newSelectedTile;

        // Keeps non-grid-limit tiles that either have no Interactable (players and reflections) or
        // have one whose isInteractable is true.
        var interactableTiles = _interactableTiles
            .Select(tile => new {
                tile, 
                interactable = tile.GetComponent<Interactable>()
            })
            .Where(a => !a.tile.isGridLimit && (a.interactable == null || (a.interactable is { isInteractable: true })))
            .Select(a => a.tile)
            .ToList();

        // When nothing passes the filter and the selection is null or a grid limit, the grid
        // center is used; for a grid of (7,5) the center (3.5,2.5) rounds to (4,2), because
        // Mathf.RoundToInt rounds halves to even.
        if (interactableTiles.Count < 1) {
            if (selectedTile == null || selectedTile.isGridLimit) {
                var center = Vector2Int.RoundToInt((Vector2)TileManager.Instance.gridSize / 2f);
                return TileManager.Instance.GetTileAtGridPosition(center);
            }
                
            return newSelectedTile;
        }
        
        // A selection that is not in the filtered list is treated as index 0.
        var selectedTileIndex = interactableTiles.Contains(selectedTile) ? interactableTiles.IndexOf(selectedTile) : 0;
        var newTileIndex = selectedTileIndex;
        // A grid-limit selection also steps back one entry without input. Mathf.Repeat wraps the
        // index: from 0 with 5 entries, -1 becomes 4.
        if (_shoulderLeftAction.WasPressedThisFrame() || newSelectedTile.isGridLimit) {
            newTileIndex = (int)Mathf.Repeat(newTileIndex - 1, interactableTiles.Count);
        } else if (_shoulderRightAction.WasPressedThisFrame()) {
            newTileIndex = (int)Mathf.Repeat(newTileIndex + 1, interactableTiles.Count);
        }

        if (selectedTileIndex != newTileIndex)
            newSelectedTile = interactableTiles[newTileIndex];

        return newSelectedTile;
    }

    /// <summary>
    /// Shows or hides the first child object, which holds the selector visual.
    /// </summary>
    public void DisplayTileSelectorVisual(bool display) => transform.GetChild(0).gameObject.SetActive(display);

    public void SwitchToNeighbourTile(Vector3 direction) {
        // After normalizing, (0.8,0,0.6) gives an abs difference of 0.2, below the default 0.5,
        // and rounds to the diagonal (1,0,1); (0.95,0,0.31) differs by 0.64 and becomes
        // Vector3.right.
        direction.Normalize();

        var currentTile = selectedTile;
        var absX = Mathf.Abs(direction.x);
        var absZ = Mathf.Abs(direction.z);
        var isMovingDiagonally = Mathf.Abs(absX - absZ) < diagonalMovementThreshold;
        if (isMovingDiagonally) {
            direction = new Vector3(Mathf.RoundToInt(direction.x), 0f, Mathf.RoundToInt(direction.z));
        } else {
            direction = absX > absZ ? Vector3.right * Mathf.Sign(direction.x) : Vector3.forward * Mathf.Sign(direction.z);
        }
        
        // Settled tiles use their stored neighbour data; while tiles are moving, the neighbour is
        // looked up in real time.
        var neighbourTileData = TileManager.Instance.TilesAreSettled ? currentTile.GetNeighbourInDirection(direction) : currentTile.GetNeighbourInDirectionRealTime(direction);

        // Set new tile only if it isn't a grid limit tile
        if (neighbourTileData != null && !neighbourTileData.tile.isGridLimit) {
            // The grid-limit check is on neighbourTileData.tile, while the selection becomes
            // absoluteNeighbourTile.
            selectedTile = neighbourTileData.absoluteNeighbourTile;
        }
    }

    /// <summary>
    /// Smooths two material parameters toward the movement input: strength follows the input
    /// magnitude, and the angle follows its direction.
    /// </summary>
    private void UpdateTileSelectorRotationShaderParams() {
        var movementDelta = _movementDelta.ReadValue<Vector2>();
        
        var prevRotationStrength = tileSelectorRenderer.material.GetFloat(RotationVisualStrengthShaderParam);
        var targetRotationStrength = Mathf.Clamp01(movementDelta.magnitude);
        // The previous value is read back from the material, so the smoothing state lives there;
        // the factor deltaTime/0.1 is about 0.17 at 60 fps.
        var newRotationStrength = Mathf.Lerp(prevRotationStrength, targetRotationStrength, Time.deltaTime / 0.1f);

        tileSelectorRenderer.material.SetFloat(RotationVisualStrengthShaderParam, newRotationStrength);

        // With no input only the strength fades; the last angle is kept.
        if (movementDelta.magnitude <= 0f)
            return;
        
        // The angle is stored as a fraction of a full turn (0 to 1) and converted to degrees here.
        var prevRotationAngle = tileSelectorRenderer.material.GetFloat(RotationAngleShaderParam) * 360f;
        // Up input (0,1) gives 0+180 = 180°, stored as 0.5; right input (1,0) gives 90+180 = 270°,
        // stored as 0.75.
        var targetRotationAngle = Vector2.SignedAngle(movementDelta, Vector2.up) + 180f;
        // LerpAngle turns the short way across the 0/360 wrap before the result is scaled back to
        // a fraction.
        var clampedRotationAngle = Mathf.LerpAngle(prevRotationAngle, targetRotationAngle, Time.deltaTime / 0.1f) / 360f;

        tileSelectorRenderer.material.SetFloat(RotationAngleShaderParam, clampedRotationAngle);
    }

    private void OnDrawGizmosSelected() {
        // Picks a new fully saturated random hue on each gizmo redraw.
        Gizmos.color = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 1f, 1f);
        Gizmos.DrawWireCube(transform.position, new Vector3(1f, 0.1f, 1f));
    }
}
