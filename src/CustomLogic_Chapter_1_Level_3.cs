/*
 * Plays an NPC's animation once, the first time a chosen locked tile becomes unlocked. Start finds
 * both tiles by grid coordinates after the first frame, and Update polls the lock state until the
 * animation has played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomLogic_Chapter_1_Level_3 : MonoBehaviour
{
    public Vector2Int lockedTileCoords;
    public Vector2Int npcCoords;

    private Tile _lockedTile;
    private Tile _npcTile;
    private LockedTileInteractable _lockedTileInteractable;
    private Animation _npcAnimationComponent;

    private bool _unlockTileSequencePlayed;
    
    private IEnumerator Start()
    {
        // Until these lookups finish, _lockedTileInteractable stays null and Update returns early.
        yield return new WaitForEndOfFrame();
        
        _npcTile = TileManager.Instance.GetTileAtGridPosition(npcCoords);
        _lockedTile = TileManager.Instance.GetTileAtGridPosition(lockedTileCoords);
        _lockedTileInteractable = _lockedTile.GetComponent<LockedTileInteractable>();
        _npcAnimationComponent = _npcTile.GetComponent<Animation>();
    }

    private void Update()
    {
        // Also returns when the locked tile has no LockedTileInteractable;
        // _unlockTileSequencePlayed keeps the animation from restarting on later frames.
        if (_lockedTileInteractable == null || !_lockedTileInteractable.tileIsUnlocked || _unlockTileSequencePlayed) return;
        
        _npcAnimationComponent.Play();
        _unlockTileSequencePlayed = true;
    }
}
