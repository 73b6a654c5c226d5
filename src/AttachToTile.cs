/*
 * After a short delay, moves this object onto a tile. The target is either the runtime tile of a
 * chosen character or, with None, the first tile whose initial coordinates equal tileStartCoords.
 * The object is reparented to the tile, or to one of its children by index, and optionally snapped
 * to the local origin. A copy with this component removed is then placed at the same local spot on
 * the tile's ghost tile. Null or ghost tiles are never used as targets.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class AttachToTile : MonoBehaviour
{
    public enum CharacterToAttachTo
    {
        None,
        PlayerCharacter,
        PlayerReflection,
        Tove,
        Bruna,
        Exupery,
        Sendak,
        Lindgren,
        Tomi,
    }
    
    /// <summary>
    /// -1 means the tile's own transform. Any other value is a child index, used on both the tile
    /// and its ghost.
    /// </summary>
    public int specificChildToAttachTo = -1;
    public Vector2Int tileStartCoords;
    public bool keepOffset = true;
    public CharacterToAttachTo characterToAttachTo;

    private IEnumerator Start()
    {
        // If the object's attacned to a character wait until the player character manager has been initialized.
        if (characterToAttachTo != CharacterToAttachTo.None)
        {
            // Character tiles are read from PlayerCharacterManager, so this waits until its
            // instance exists. The 0.2 s delay applies in both branches.
            while (PlayerCharacterManager.Instance == null)
            {
                yield return new WaitForEndOfFrame();
            }

            Invoke(nameof(DoAttach), 0.2f);
        }
        else
        {
            Invoke(nameof(DoAttach), 0.2f);
        }
    }

    private void DoAttach()
    {
        Tile tileToAttachTo;
        
        var characterManager = PlayerCharacterManager.Instance;

        switch (characterToAttachTo)
        {
            case CharacterToAttachTo.PlayerCharacter:
                tileToAttachTo = characterManager.playerCharacter.runtimeTileReference;
                break;
            case CharacterToAttachTo.PlayerReflection:
                tileToAttachTo = characterManager.reflectionCharacter.runtimeTileReference;
                break;
            case CharacterToAttachTo.Tove:
                tileToAttachTo = characterManager.tove.runtimeTileReference;
                break;
            case CharacterToAttachTo.Bruna:
                tileToAttachTo = characterManager.bruna.runtimeTileReference;
                break;
            case CharacterToAttachTo.Exupery:
                tileToAttachTo = characterManager.exupery.runtimeTileReference;
                break;
            case CharacterToAttachTo.Sendak:
                tileToAttachTo = characterManager.sendak.runtimeTileReference;
                break;
            case CharacterToAttachTo.Lindgren:
                tileToAttachTo = characterManager.lindgren.runtimeTileReference;
                break;
            case CharacterToAttachTo.Tomi:
                tileToAttachTo = characterManager.tomi.runtimeTileReference;
                break;
            case CharacterToAttachTo.None:
            default:
                // Gives null when no tile matches, which makes DoAttach return without attaching.
                tileToAttachTo = TileManager.Instance.allTiles.FirstOrDefault(tiles => tiles.initialCoordinates == tileStartCoords);
                break;
        }

        if (tileToAttachTo == null || tileToAttachTo.isGhostTile)
        {
            return;
        }
        
        // Set parent and position in transform.
        transform.SetParent(specificChildToAttachTo == -1 ? tileToAttachTo.transform : tileToAttachTo.transform.GetChild(specificChildToAttachTo));

        if (!keepOffset)
        {
            transform.localPosition = Vector3.zero;
        }
        
        // The tile's ghost tile receives the copied object.
        HandleGhostTile(tileToAttachTo.ghostTile);
    }

    private void HandleGhostTile(Tile tileToAttachTo)
    {
        // Instantiating gameObject also copies this component, so the copy's AttachToTile is
        // destroyed to keep the copy from running the attach logic itself.
        var ghostObject = Instantiate(gameObject, specificChildToAttachTo == -1 ? tileToAttachTo.transform : tileToAttachTo.transform.GetChild(specificChildToAttachTo));
        
        Destroy(ghostObject.GetComponent<AttachToTile>());
        
        var thisTransform = transform;
        // Only local position and rotation are copied; scale stays as cloned.
        ghostObject.transform.localPosition = thisTransform.localPosition;
        ghostObject.transform.localRotation = thisTransform.localRotation;
    }
}
