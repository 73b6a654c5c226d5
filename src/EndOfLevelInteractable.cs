using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

// We pair the end of level script to the exit door prefab and interactable system, handling the triggering of the exit door animations and the loading of the next level

public class EndOfLevelInteractable : Interactable {
    /// <summary>
    /// Hashed once so animator calls don't hash the parameter name on every call.
    /// </summary>
    private static readonly int LockedDoorAnimatorParam = Animator.StringToHash("isLocked");
    private static readonly int DoorOpenAnimParam = Animator.StringToHash("doorOpen");
    private LoadNextLevel _loadNextLevelComponent;
    private bool _isLocked;
    private bool _doUnlockAnimation;
    private bool _setupLockedDoorInteractionCompleted;

    [Header("End of Level Interactable Parameters")]
    public List<Vector3> endOfLevelTriggerCoords = new();


    public List<Tile> playerTiles = new();
    public Animator animator;
    public float doorHasBeenOpenedPercent = 0.3333f; 
    [HideInInspector] public bool doorHasBeenOpened;
    public delegate void LockStateChangedDelegate(bool isLocked); public event LockStateChangedDelegate OnLockStateChanged;
    public SceneReference levelToLoad;
    public FMODUnity.StudioEventEmitter openDoorSFX;
    public List<TextPrompt.TextBlock> needKeyText;
    public List<TextPrompt.TextBlock> usedKeyText;
    public GameObject[] lockElementsToHide;

    /// <summary>
    /// Every assignment raises OnLockStateChanged, even when the value does not change.
    /// </summary>
    private bool IsLocked {
        get => _isLocked;
        set {
            _isLocked = value;
            OnLockStateChanged?.Invoke(_isLocked);
        }
    }

    // Call the base start
    public override void Start() {
        base.Start();
        
        // If the tile is a ghost tile (for object tiles and reflection special effects) or is not one of the level's tiles, we don't want this script to do anything else
        if (thisTile.isGhostTile || !TileManager.Instance.allTiles.Contains(thisTile)) return;

        // Only PlayerTile entries are kept. GetClosestCharacterName casts every entry to
        // PlayerTile and reads index 0, so it needs at least one.
        playerTiles = TileManager.Instance.allTiles.OfType<PlayerTile>().Cast<Tile>().ToList();

        SetupLevelToLoad();
    }

    // When this tile needs to load its linked level or levels, we call this
    private void SetupLevelToLoad() {
        var endOfLevelOverrideParams = SetupEndOfLevelConditions.Instance.multiDoorsOverride;

        // With more than one override, each door finds its own entry by its initial coordinates.
        // Otherwise entry 0 is used, so the list must hold at least one.
        if (endOfLevelOverrideParams.Count > 1) {
            var overrides = endOfLevelOverrideParams.FirstOrDefault(overrides => overrides.DoorCoords == thisTile.initialCoordinates);

            if (overrides != null) {
                levelToLoad = overrides.levelToLoad;
                IsLocked = overrides.isLocked;
                SetupLockVisuals();

                // First throws unless every listed coordinate matches the start coordinates of
                // some immovable tile.
                var immovableTiles = overrides.EndOfLevelTileCoords
                    .Select(endOfLevelTileCoord => TileManager.Instance.immovableTiles
                        .First(it => it.startCoords == endOfLevelTileCoord))
                    .ToList();

                foreach (var endOfLevelTile in immovableTiles) {
                    endOfLevelTriggerCoords.Add(endOfLevelTile.transform.position);
                }
            }
            else {
                // Error: we have no override found for this tile.
                Debug.LogError("Override params are null, despite having multiple doors.", gameObject);
            }
        }
        else {
            levelToLoad = endOfLevelOverrideParams[0].levelToLoad;
            IsLocked = endOfLevelOverrideParams[0].isLocked;
            SetupLockVisuals();

            // Single-door levels treat every GoalPosition immovable tile as a trigger.
            foreach (var immovableTile in TileManager.Instance.immovableTiles.Where(it => it.tileType == ImmovableTile.TileType.GoalPosition)) {
                endOfLevelTriggerCoords.Add(immovableTile.transform.position);
            }
        }

        // Runs on every path. When no override is found, the inspector's levelToLoad is kept,
        // IsLocked stays false and no trigger coordinates are added.
        _loadNextLevelComponent = gameObject.AddComponent<LoadNextLevel>();
        _loadNextLevelComponent.levelToLoad = levelToLoad;
    }

    private void SetupLockVisuals() {
        // Unlocked doors hide their lock pieces. Locked ones only set the animator flag, which
        // OpenDoor clears when _doUnlockAnimation is set.
        if (!IsLocked) {
            foreach (var lockElement in lockElementsToHide) {
                lockElement.SetActive(false);
            }
            return;
        }

        animator.SetBool(LockedDoorAnimatorParam, true);
    }

    // We call this to open the door in the level select, to show that the player has completed that level
    public void MarkDoorVisited() {
        // Sets the open parameter without animating, so with the default 0.3333 the door rests
        // about a third open.
        animator.SetFloat (DoorOpenAnimParam, doorHasBeenOpenedPercent);
    }

    // We call this from the textprompt system on its unlocked interactable. This triggers the open door animation and load the next level after a set amount of time
    public void EndLevel() {
        // The coroutine is started by name, so renaming OpenDoor breaks this call without a
        // compile error. 1f is the fully open value.
        StartCoroutine("OpenDoor", 1f);
    }

    /// <summary>
    /// percentage is both the target and the duration. The parameter is t / percentage, and t grows
    /// by deltaTime from the current value. With 1, a closed door opens in about 1 s and a visited
    /// door at 0.3333 in about 0.67 s.
    /// </summary>
    private IEnumerator OpenDoor(float percentage) {
        // Input is cut first so nothing else can be interacted with during the unlock, the opening
        // and the fade.
        InputManager.Instance.AllowInteract = false;

        doorHasBeenOpened = true;
        
        // A key-unlocked door plays its unlock first and waits 1 s before opening.
        if (_doUnlockAnimation) {
            animator.SetBool(LockedDoorAnimatorParam, false);
            yield return new WaitForSeconds(1f);
        }
        
        LevelCompleteSFX.Instance.eventEmitter.Play();

        var fadeTriggered = false;
        var t = animator.GetFloat(DoorOpenAnimParam);
        
        openDoorSFX.Play();
        while (t < percentage) {
            animator.SetFloat(DoorOpenAnimParam, t / percentage);
            t += Time.deltaTime;

            // Tell scene transition manager to fade the screen out as the animation plays.
            if(SceneTransitionManager.Instance != null && !fadeTriggered && t / percentage * percentage > 0.75f * percentage) {
                _loadNextLevelComponent.FadeAndLoadNextLevel(false);
                fadeTriggered = true;
            }
            
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    // Check if the player is valid and valid entering state, and if the tiles are settled, to be able to interact with this goal block
    protected override void ValidateInteractableConditions(bool areTilesSettled) {
        // Ghost tiles never become interactable.
        if (thisTile.isGhostTile) return;

        GetClosestCharacterName();
        
        if (areTilesSettled) {
            // Every trigger coordinate must hold one of the player tiles. All is true on an empty
            // list, so a door with no trigger coordinates passes whenever tiles are settled.
            var playersValidState = endOfLevelTriggerCoords.Select(pos => TileManager.Instance.GetTileAtGridPosition(pos)).All(tileToCheck => playerTiles.Contains(tileToCheck));
            // The click handler is rewired once, on the first settled check, and the flag stops it
            // repeating.
            if (IsLocked && !_setupLockedDoorInteractionCompleted) {
                SetupLockedDoorInteraction();
                _setupLockedDoorInteractionCompleted = true;
            }
            ToggleCanInteract(playersValidState);
        }
        else {
            ToggleCanInteract(false);
        }
    }

    private void GetClosestCharacterName() {
        // Ties keep the earlier tile because the comparison is strict.
        var currentPlayerTile = (PlayerTile) playerTiles[0];
        
        var currentDistance = float.MaxValue;

        foreach (var playerTile in playerTiles) {
            var distance = Vector3.Distance(transform.position, playerTile.transform.position);
            if (distance < currentDistance) {
                currentDistance = distance;
                currentPlayerTile = (PlayerTile) playerTile;
            }
        }

        // Set the active pronoun and character name items to that of the closest character.
        currentCharacterName = currentPlayerTile.characterName;
        currentCharacterPronoun = currentPlayerTile.pronoun;
    }

    /// <summary>
    /// RemoveAllListeners also drops the default listener that invokes
    /// eventsToTriggerAtInteraction, so a locked door's click goes only through CheckSaveData.
    /// </summary>
    private void SetupLockedDoorInteraction() {
        var button = interfaceElement.button.buttonComponent;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(CheckSaveData);
    }

    /// <summary>
    /// A saved Key above 0 is spent to open the door. With none, needKeyText is shown and nothing
    /// else changes.
    /// </summary>
    private void CheckSaveData() {
        var textBlocks = needKeyText;

        if (SaveDataManager.Instance.CheckSavedInt("Key") > 0) {
            if (usedKeyText.Count > 0) {
                // With usedKeyText, spending the key, saving the door flag and running the
                // interaction events all wait until the prompt closes, in that order.
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () => SaveDataManager.Instance.AddValue("Key", -1, true);
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () =>
                    SaveDataManager.Instance.AddValue(
                        $"{SaveDataManager.Instance.CurrentSceneDataString()}_{thisTile.initialCoordinates.ToString()}_Door",
                        false);
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () => eventsToTriggerAtInteraction?.Invoke();

                // Set before the prompt, so the unlock animation is already requested when the
                // events run.
                _doUnlockAnimation = true;
                textBlocks = usedKeyText;
                interfaceElement.textWindow.revealText.SetupTextStrings(textBlocks);
                interfaceElement.SetWindowVisibility(true);
                return;
            }

            // Without usedKeyText the same steps run at once. The flag is set before the events so
            // it is in place if they open the door.
            _doUnlockAnimation = true;
            SaveDataManager.Instance.AddValue("Key", -1, true);
            SaveDataManager.Instance.AddValue(
                $"{SaveDataManager.Instance.CurrentSceneDataString()}_{thisTile.initialCoordinates.ToString()}_Door",
                false);
            
            eventsToTriggerAtInteraction?.Invoke();
            return;
        }

        interfaceElement.textWindow.revealText.SetupTextStrings(textBlocks);
        interfaceElement.SetWindowVisibility(true);
    }
}
