using System.Linq;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A base class for creating Interactable actions for the player in sequences.
/// You shouldn't place this script directly on any objects, just inherit from it.
/// </summary>
public class Interactable : MonoBehaviour
{
    public enum HowToTriggerInteractable
    {
        ThroughTriggerSystem,   // The button is triggered through a physical interaction with a tile
        Manually,               // The button is either triggered through events via the inspector, or by Unity Events
        AtLevelLoad             // The button is triggered at level start
    }

    public bool isInteractable = true;

    public bool canRepeatInteraction = true;
    
    public float buttonOffset = 1f;
    public LocalizedString currentCharacterName;
    public PlayerTile.Pronoun currentCharacterPronoun;
    public bool displayTextPromptIndicator;
    
    public bool bypassInteractButtonAndTriggerInteractableImmediately;
    
    public HowToTriggerInteractable howToTriggerInteractable;
    public UnityEvent eventsToTriggerAtInteraction;
    public RevealText.ForceTextWindowCorner forceTextWindowCorner;
    
    protected TileManager tileManager;
    
    [HideInInspector] public Tile thisTile;
    [HideInInspector] public ImmovableTile immovableTile;
    [HideInInspector] public bool isImmovableTile;
    [HideInInspector] public InteractableInterfaceSystem.InteractableInterfaceElement interfaceElement;
    
    private bool _eventsHaveTriggered;

    /// <summary>
    /// Start() is virtual to allow subclasses to override.
    /// </summary>
    public virtual void Start()
    {
        // This is only a starting value. An adjacent or co-located PlayerTile replaces it with its
        // own pronoun once the tiles settle.
        currentCharacterPronoun = SaveDataManager.Instance.RetrievePlayerDefinedPronouns();

        GetAssociatedTile();
        tileManager = TileManager.Instance;
        // && binds tighter than ||, so setup stops for an immovable tile not listed in
        // immovableTiles, or for a regular tile that is a ghost or isn't in allTiles. Those
        // interactables never subscribe to settle checks, and interfaceElement stays unassigned.
        if (isImmovableTile && !tileManager.immovableTiles.Contains(immovableTile) ||
            !isImmovableTile && (thisTile.isGhostTile || !tileManager.allTiles.Contains(thisTile))) {
            return;
        }
        
        tileManager.CheckTilesAreSettled += ValidateInteractableConditions;
        SetupInteractableInterface();

        // Trigger the events shortly after the level has loaded
        if (howToTriggerInteractable == HowToTriggerInteractable.AtLevelLoad)
        {
            // This runs 0.5 s after Start rather than during it. TriggerEventsManually needs
            // interfaceElement, which was assigned just above.
            Invoke(nameof(TriggerEventsManually), 0.5f);
        }
    }

    private void GetAssociatedTile()
    {
        thisTile = GetComponent<Tile>();
        if (thisTile != null)
        {
            return;
        }

        immovableTile = GetComponent<ImmovableTile>();
        // The flag is set before the null check. An object with neither component is therefore
        // treated as immovable, with a null immovableTile.
        isImmovableTile = true;
        if (immovableTile != null)
        {
            return;
        }
        
        Debug.LogWarning("Interactable is neither an immovable tile nor a regular tile, " +
                         "this is OK if this interactable is part of a CameraScroller",
            gameObject);
    }

    /// <summary>
    /// Sets whether this interactable can be used.
    /// </summary>
    /// <param name="canInteract"></param>
    public virtual void ToggleCanUseInteractable(bool canInteract = true)
    {
        isInteractable = canInteract;
    }
    
    public virtual void ToggleDisplayTextPromptIndicator(bool shouldDisplayIndicator)
    {
        displayTextPromptIndicator = shouldDisplayIndicator;
    }

    /// <summary>
    /// Requests a UI element from the InteractableInterfaceSystem singleton to set up the button for interaction
    /// </summary>
    public virtual void SetupInteractableInterface()
    {
        InteractableInterfaceSystem interfaceSystem = InteractableInterfaceSystem.Instance;
        interfaceElement = interfaceSystem.SetupNewInteractable(this);
        eventsToTriggerAtInteraction.AddListener(() => _eventsHaveTriggered = true);
    }

    /// <summary>
    /// Invokes the button's click events once, regardless of the player's position
    /// </summary>
    public void TriggerEventsManually()
    {
        // Make the interactable usable, but only once, and trigger immediately when it becomes available
        canRepeatInteraction = false;
        // Together with canRepeatInteraction being false, these flags mean the button fires once.
        // Later ToggleCanInteract calls return early after hasShownDialogue is set.
        isInteractable = true;
        bypassInteractButtonAndTriggerInteractableImmediately = true;
        
        // This invokes the listeners directly, skipping the visibility checks that
        // TryTriggerButtonEvents applies.
        interfaceElement.button.buttonComponent.onClick.Invoke();
    }

    /// <summary>
    /// Invokes the button's click events if the button is shown and the text window isn't.
    /// </summary>
    public void TryTriggerButtonEvents()
    {
        // The click only fires while the button is showing and no text window is open.
        if (!interfaceElement.IsWindowVisible() && interfaceElement.IsButtonVisible())
        {
            interfaceElement.button.buttonComponent.onClick.Invoke();
        }
    }

    /// <summary>
    /// Checks whether a player character is next to this interactable and shows or hides the button accordingly.
    /// Virtual to allow subclasses to change the conditions.
    /// </summary>
    /// <param name="areTilesSettled"></param>
    protected virtual void ValidateInteractableConditions(bool areTilesSettled)
    {
        // This interactable is a regular tile
        if (!isImmovableTile)
        {
            if (thisTile.isGhostTile)
            {
                return;
            }
            
            // Raised tiles, and any tile while the board is still settling, can't interact. The
            // else branch clears the character name and hides the button.
            if (areTilesSettled && thisTile.tileState != Tile.TileState.Raised)
            {
                // The neighbours are checked in the order forward, left, back, right, and || stops
                // at the first match. CheckNeighbourIsPlayer only writes the name and pronoun on
                // success, so the first matching neighbour's values are kept.
                bool checkNeighbours = CheckNeighbourIsPlayer(Vector3.forward) ||
                                       CheckNeighbourIsPlayer(Vector3.left) ||
                                       CheckNeighbourIsPlayer(Vector3.back) ||
                                       CheckNeighbourIsPlayer(Vector3.right);

                ToggleCanInteract(checkNeighbours);
            }
            else
            {
                currentCharacterName = null;
                ToggleCanInteract(false);
            }
        }
        // If this is an immovable tile, check whether a PlayerTile occupies the same grid position, so this tile
        // responds to the right player character
        else
        {
            if (areTilesSettled)
            {
                // An immovable tile needs the player on its own grid position, not next to it.
                // Only the first tile found there is checked, and it must be a PlayerTile.
                var playerTileResult = tileManager.allTiles.FirstOrDefault(tile => tile.gridPosition == immovableTile.gridPosition);
                if (playerTileResult != null && playerTileResult is PlayerTile playerTile)
                {
                    currentCharacterName = playerTile.characterName;
                    currentCharacterPronoun = playerTile.pronoun;
                    ToggleCanInteract(true);
                }
                else
                {
                    // The name and pronoun from the last match are kept here. Only the unsettled
                    // branch clears the name.
                    ToggleCanInteract(false);
                }
            }
            else
            {
                currentCharacterName = null;
                ToggleCanInteract(false);
            }
        }
    }

    /// <summary>
    /// Check if this button has had the events trigger once.
    /// </summary>
    /// <returns></returns>
    public bool HaveEventsTriggered()
    {
        return _eventsHaveTriggered;
    }

    /// <summary>
    /// Checks whether a player tile that can interact is the neighbour in the given direction, and if so sets it as
    /// the active player character
    /// </summary>
    /// <param name="direction"></param>
    /// <returns></returns>
    private bool CheckNeighbourIsPlayer(Vector3 direction)
    {
        Tile neighbourTile = thisTile.GetNeighbourInDirection(direction).tile;

        // Empty, raised and non-player neighbours all return false and leave currentCharacterName
        // untouched.
        if (neighbourTile == null || neighbourTile.tileState == Tile.TileState.Raised || (neighbourTile as PlayerTile == null))
        {
            return false;
        }
        
        PlayerTile playerTile = (PlayerTile) neighbourTile;
        // A PlayerTile with canInteract turned off doesn't count as a neighbour.
        if (!playerTile.canInteract)
        {
            return false;
        }

        currentCharacterName = playerTile.characterName;
        currentCharacterPronoun = playerTile.pronoun;
        return true;
    }

    public void DebugMessage(string message)
    {
        Debug.Log(message, this);
    }

    /// <summary>
    /// Handles pushing the button upwards into view and enables it to be tapped for the UnityEvents method call
    /// </summary>
    public void ToggleCanInteract(bool canInteract)
    {
        // If this button isn't interactable or it has already been shown before but repeat interactions are disabled,
        // return
        if (!isInteractable || interfaceElement.hasShownDialogue && !canRepeatInteraction)
        {
            return;
        }
        
        // If this button can be triggered through proximity, and shouldn't otherwise stand idle, invoke the OnClick event,
        // which will perform all operations otherwise performed by tapping this button.
        if (canInteract && bypassInteractButtonAndTriggerInteractableImmediately)
        {
            interfaceElement.button.buttonComponent.onClick.Invoke();
            return;
        }
        
        interfaceElement.SetButtonVisibility(canInteract);
    }
}
