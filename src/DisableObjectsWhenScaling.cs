/*
 * Hides a list of GameObjects while the tile's isTeleporting flag is set and shows them again once
 * it clears, polling every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableObjectsWhenScaling : MonoBehaviour
{
    public List<GameObject> objectsToDisable = new List<GameObject>();
    
    public Tile tile;
    
    /// <summary>
    /// Holds the last applied state so SetActive runs only when the flag changes.
    /// </summary>
    private bool _objectsDisabled = false;

    private void Update()
    {
        // Falls back to the Tile on the same GameObject when none is assigned.
        if (tile == null)
            tile = GetComponent<Tile>();
        
        if (!_objectsDisabled && tile.isTeleporting) 
        {
            foreach (var t in objectsToDisable)
                t.SetActive(false);
            
            _objectsDisabled = true;
        }
        else if (_objectsDisabled && !tile.isTeleporting)
        {
            foreach (var t in objectsToDisable)
                t.SetActive(true);
            
            _objectsDisabled = false;
        }
    }
}
