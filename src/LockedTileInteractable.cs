/*
 * Runs a locked tile that holds still until the player has a key. Start restores an unlock saved
 * for this scene and tile, or keeps the tile immovable and routes its button to
 * SetupLockedTileInteraction. A tap with a saved key count above zero saves the unlock, can spend
 * one key, and plays the unlock, either at once or after the used-key prompt closes. Without a key
 * it shows needKeyText. DoUnlockAnimation blocks interact input, sets the tile state, and hands
 * off to FinishLockUnlockSequence, which refreshes the tiles and turns input back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The script that handles locked interactable tiles
/// </summary>
public class LockedTileInteractable : Interactable
{
    public List<TextPrompt.TextBlock> needKeyText;    // Must have at least 1 block
    public List<TextPrompt.TextBlock> usedKeyText;
    /// <summary>
    /// Name of the saved int that counts held keys; any value above zero unlocks, and
    /// consumeItemAfterUse takes one away.
    /// </summary>
    public string saveDataString = "Key";
    public bool consumeItemAfterUse = true;
    
    public FmodAnimationEvent fmodAnimationEvent;
        
    [Space]
    public float tileRefreshTime;

    [HideInInspector] public bool tileIsUnlocked;
    
    private Animation _animation;
    
    /// <summary>
    /// Replaces the base Start rather than extending it, so it wires the tile-settled check and
    /// interface itself.
    /// </summary>
    public override void Start()
    {
        // Get script references
        thisTile = GetComponent<Tile>();
        tileManager = TileManager.Instance;

        if (thisTile.isGhostTile || !tileManager.allTiles.Contains(thisTile))
        {
            return;
        }
        
        _animation = GetComponent<Animation>();
        // Keyed on the scene and the tile's initial coordinates, so the key stays the same after
        // the tile has moved.
        string unlockKey = $"{SaveDataManager.Instance.CurrentSceneDataString()}_{thisTile.initialCoordinates}_Unlocked";
        
        // Check if this tile has been unlocked
        bool? tileHasBeenUnlocked = SaveDataManager.Instance.CheckSavedBool(unlockKey);
        // Any saved value here, even false, counts as unlocked.
        if (tileHasBeenUnlocked != null)
        {
            Destroy(fmodAnimationEvent.gameObject);
            
            DoUnlockAnimation(true);
            thisTile.initialTileState = Tile.TileState.Movable;
            thisTile.tileState = Tile.TileState.Movable;
            ToggleCanUseInteractable(false);
            
            // Trigger events
            foreach (var block in usedKeyText)
            {
                // Reruns the used-key custom events without showing their text, so a tile loaded
                // as unlocked gets the same effects again.
                block.customEventsToExecute.Invoke();
            }
        }
        else
        {
            // Setup components on interactable tiles
            DoUnlockAnimation(false);
            thisTile.tileState = Tile.TileState.Immovable;
            tileManager.CheckTilesAreSettled += ValidateInteractableConditions;

            SetupInteractableInterface();
            Button button = interfaceElement.button.buttonComponent;
            // Clears runtime listeners on the button, so a tap runs only the key check.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(SetupLockedTileInteraction);
        }
    }

    private void SetupLockedTileInteraction()
    {
        List<TextPrompt.TextBlock> currentText = needKeyText;
        // With no saved count, null > 0 is false in C#, so the need-key text is shown.
        if (SaveDataManager.Instance.CheckSavedInt(saveDataString) > 0)
        {
            // This interactable no longer needs to be interacted with afterwards
            canRepeatInteraction = false;

            // Unlocking waits for the prompt to close, and the closing handlers run in the order
            // they were added: spend the key, save the unlock, hide the button, animate.
            if (usedKeyText.Count > 0)
            {
                // A player must dismiss the text prompt before unlocking the door
                if (consumeItemAfterUse)
                {
                    // Consume the item once the text prompt has been closed
                    interfaceElement.textWindow.revealText.OnTextPromptClosed += () => 
                        SaveDataManager.Instance.AddValue(saveDataString, 
                            -1, 
                            true);
                }
                
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () => 
                    SaveDataManager.Instance.AddValue(
                        $"{SaveDataManager.Instance.CurrentSceneDataString()}_{thisTile.initialCoordinates}_Unlocked", 
                        true);
                
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () => ToggleCanInteract(false);
                interfaceElement.textWindow.revealText.OnTextPromptClosed += () => DoUnlockAnimation(true);

                ToggleCanUseInteractable(false);

                currentText = usedKeyText;
                interfaceElement.textWindow.revealText.SetupTextStrings(currentText);
                interfaceElement.SetWindowVisibility(true);
            }
            else
            {
                if (consumeItemAfterUse)
                    SaveDataManager.Instance.AddValue(saveDataString, -1, true);
                SaveDataManager.Instance.AddValue(
                    $"{SaveDataManager.Instance.CurrentSceneDataString()}_{thisTile.initialCoordinates}_Unlocked", 
                    true);
                
                // Runs before isInteractable is cleared, because ToggleCanInteract returns at once
                // when isInteractable is false and would leave the button showing.
                ToggleCanInteract(false);
                DoUnlockAnimation(true);
                isInteractable = false;
            }
        }
        else
        {
            interfaceElement.textWindow.revealText.SetupTextStrings(currentText);
            interfaceElement.SetWindowVisibility(true);
        }
    }

    private void DoUnlockAnimation(bool canMove)
    {
        // disable the text prompt indicator and inputs
        ToggleDisplayTextPromptIndicator(false);
        InputManager.Instance.AllowInteract = false;

        if (canMove)
        {
            _animation.Play();

            if (thisTile.ghostTile != null) 
                thisTile.ghostTile.GetComponent<Animation>().Play();
            
            thisTile.tileState = Tile.TileState.Movable;
            // Interact input stays off until this delayed call runs.
            Invoke(nameof(FinishLockUnlockSequence), tileRefreshTime);
        }
        else
        {
            thisTile.tileState = Tile.TileState.Immovable;
            // A locked tile has no animation to wait for, so tiles refresh and input returns
            // straight away.
            FinishLockUnlockSequence();
        }
        
        tileIsUnlocked = canMove;
    }
    
    private void FinishLockUnlockSequence()
    {
        // refresh the tiles and re-enable inputs
        tileManager.RefreshTiles(true);
        
        InputManager.Instance.AllowInteract = true;
    }
}
