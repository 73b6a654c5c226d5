/*
 * Blocks input every frame until TriggerIntroText refreshes the tiles, fires the prompt cached 0.5
 * s after start, and sets the flag that releases Update's hold.
 */
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_12_Level_0 : MonoBehaviour
{
    public Vector2Int textTileCoords;
    
    private TextPrompt _textPrompt;
    private bool _introTextTriggered;
    
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        InputManager.Instance.AllowInteract = false;
        _textPrompt = TileManager.Instance.GetTileAtGridPosition(textTileCoords).GetComponent<TextPrompt>();
    }
    
    private void Update()
    {
        // This is applied every frame, so any other code setting AllowInteract to true is
        // overridden until the flag is set.
        if(!_introTextTriggered)
        {
            InputManager.Instance.AllowInteract = false;
        }
    }

    public void TriggerIntroText()
    {
        TileManager.Instance.RefreshTiles(true);
        _textPrompt.TriggerEventsManually();
        _introTextTriggered = true;
    }
}
