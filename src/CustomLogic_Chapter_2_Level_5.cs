/*
 * After a short start delay, looks up the player tile, its reflection tile and a list of spleen
 * tiles by grid position, and sets the "Mirror" save value to 1 if it is not already 1. Public
 * methods, called from other game events, switch the player's face to sad, set "Mirror" to 0 while
 * fading out the reflection, or switch on the spleen tiles' Spleen and TextPrompt components.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomLogic_Chapter_2_Level_5 : MonoBehaviour
{
    public Vector2Int playerCoords;
    public Vector2Int playerReflectionCoords;
    [Space]
    public List<Vector2Int> spleenCoords;

    private PlayerReflectionTile _playerReflectionTile;
    private PlayerTile _playerTile;
    private List<Tile> _spleenTiles;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        
        // The as casts give null when the tile at these coordinates is not of the expected type.
        // Every public method relies on fields set after the 0.1 s delay.
        _playerReflectionTile = TileManager.Instance.GetTileAtGridPosition(playerReflectionCoords) as PlayerReflectionTile;
        _playerTile = TileManager.Instance.GetTileAtGridPosition(playerCoords) as PlayerTile;

        if (SaveDataManager.Instance.CheckSavedInt("Mirror") != 1) SaveDataManager.Instance.AddValue("Mirror", 1);

        _spleenTiles = new List<Tile>();
        foreach (var spleenTile in spleenCoords.Select(coord =>
                     TileManager.Instance.GetTileAtGridPosition(coord)))
            _spleenTiles.Add(spleenTile);
    }

    public void SetPlayerSadExpression()
    {
        // First throws if no child FaceSwitcher shows a face texture.
        _playerTile.GetComponentsInChildren<FaceSwitcher>().First(faceSwitcher =>
            faceSwitcher.displayCharacterCreationTexture != null &&
            faceSwitcher.displayCharacterCreationTexture.saveDataType ==
            DisplayCharacterCreationTexture.SaveDataType.Face).SetEmotion("Sad");
    }

    public void RemoveMirrorFromItems()
    {
        SaveDataManager.Instance.AddValue("Mirror", 0);
        _playerReflectionTile.FadeOut();
    }

    [ContextMenu("Enable Spleen Tiles")]
    public void EnableSpleenTiles()
    {
        foreach (var spleenTile in _spleenTiles)
        {
            var spleenComponent = spleenTile.tileTransform.GetComponentInChildren<Spleen>();
            // A missing Spleen is logged as an error and a missing TextPrompt only as a plain log
            // line. Either way the loop goes on to the next tile.
            if (spleenComponent == null)
                Debug.LogError($"no spleen component on Spleen Tile with name {spleenTile.name}", spleenTile.gameObject);
            else
                spleenComponent.enabled = true;

            var textComponent = spleenTile.GetComponent<TextPrompt>();
            if (textComponent == null)
                Debug.Log($"no text component on Spleen Tile with name {spleenTile.name}", spleenTile.gameObject);
            else
                textComponent.isInteractable = true;
        }
    }
}
