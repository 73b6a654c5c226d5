using System.Collections;
using UnityEngine;

/// <summary>
/// Locks Sendak onto the button once tiles settle and hides the fake end-of-level trigger. It then
/// presses Sendak's prompt button after 1 s.
/// </summary>
public class CustomLogic_Chapter_12_Level_8 : MonoBehaviour
{
    public Vector2Int sendakCoords;
    public Vector2Int buttonCoords;
    public Vector2Int fakeEndOfLevelTriggerCoords;

    private PlayerTile _sendakTile;
    private ImmovableTile _fakeEndOfLevelTrigger;

    public bool sendakLockedInPlace;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.2f);
        TileManager.Instance.CheckTilesAreSettled += TilesAreSettled;
        _sendakTile = TileManager.Instance.GetTileAtGridPosition(sendakCoords) as PlayerTile;
        _fakeEndOfLevelTrigger = TileManager.Instance.GetImmovableTileAtGridPosition(fakeEndOfLevelTriggerCoords)[0];
    }

    private void TilesAreSettled(bool settled)
    {
        if (!settled)
        {
            return;
        }
        
        if (!sendakLockedInPlace)
        {
            StartCoroutine(LockSendakInPlace());
        }
    }

    private IEnumerator LockSendakInPlace()
    {
        // Rechecks after 0.1 s so that a brief settle while tiles are still moving does not lock
        // Sendak, and stops if a check started by an earlier settle has locked him meanwhile.
        yield return new WaitForSeconds(0.1f);

        if (!TileManager.Instance.TilesAreSettled || sendakLockedInPlace)
        {
            yield break;
        }

        // Sendak must be standing on the button for this to work
        if (_sendakTile.gridPosition != new Vector3(buttonCoords.x + 0.5f, 0, buttonCoords.y + 0.5f))
        {
            // Grid positions hold tile centres, so button (3, 4) must match (3.5, 0, 4.5).
            yield break;
        }
        
        _sendakTile.canInteract = false;
        _sendakTile.SetTileState_Immovable();
        // Later settle events stop starting this check once the flag is set.
        sendakLockedInPlace = true;
        _fakeEndOfLevelTrigger.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(1f);
        _sendakTile.GetComponent<TextPrompt>().interfaceElement.button.buttonComponent.onClick.Invoke();
    }
}
