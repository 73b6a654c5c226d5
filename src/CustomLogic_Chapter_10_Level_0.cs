/*
 * Turns two characters reaching the end of the level into a one-time text prompt, and exposes
 * steps that reveal Sendak's end-of-level trigger and visuals and unlock his tile. After a short
 * delay, Start caches the Tove and Exupery tiles, the prompt, and the immovable tile carrying a
 * PlayerBoundsTrigger, and switches that trigger off. Every settle notification from TileManager
 * runs the occupancy check. The public methods read fields that Start fills, so they rely on its
 * delay having passed.
 */
using System.Linq;
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_10_Level_0 : MonoBehaviour
{
    public Vector2Int textPromptTileCoords;
    public Vector2Int sendakEndOfLevelTileCoords;
    public Transform sendakVisualsBogey;
    public Vector2Int firstEndOfLevelCoords;    // The left-most end-of-level area
    public Vector2Int secondEndOfLevelCoords;   // The right-most end-of-level area

    private Tile _toveTile;
    private Tile _exuperyTile;
    private TextPrompt _textPrompt;
    private ImmovableTile _sendakEndOfLevelTile;

    private bool _triggeredTextPrompt;
    
    private IEnumerator Start()
    {
        // Both managers are read only after this 0.2 s wait, so the settle handler and the public
        // methods assume Start has got past this point.
        yield return new WaitForSeconds(0.2f);
        TileManager.Instance.CheckTilesAreSettled += CheckIfShouldDisplayText;
        
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _exuperyTile = PlayerCharacterManager.Instance.exupery.runtimeTileReference;
        _textPrompt = TileManager.Instance.GetTileAtGridPosition(textPromptTileCoords).GetComponent<TextPrompt>();

        // First throws if no immovable tile at these coordinates has a PlayerBoundsTrigger. The
        // trigger stays disabled until RevealSendakEndOfLevelTrigger turns it back on.
        _sendakEndOfLevelTile = TileManager.Instance.GetImmovableTileAtGridPosition(sendakEndOfLevelTileCoords)
            .First(immovable => immovable.GetComponent<PlayerBoundsTrigger>() != null);
        _sendakEndOfLevelTile.GetComponent<PlayerBoundsTrigger>().enabled = false;
    }

    private void CheckIfShouldDisplayText(bool settled)
    {
        // The flag makes the prompt fire once. Later settles return here even when both characters
        // are still in place.
        if (!settled || _triggeredTextPrompt)
        {
            return;
        }

        // Check if Tove or Exupery are standing in both end-of-level character positions
        if (TileManager.Instance.GetTileAtGridPosition(firstEndOfLevelCoords) != _toveTile
            && TileManager.Instance.GetTileAtGridPosition(firstEndOfLevelCoords) != _exuperyTile
            || TileManager.Instance.GetTileAtGridPosition(secondEndOfLevelCoords) != _toveTile
            && TileManager.Instance.GetTileAtGridPosition(secondEndOfLevelCoords) != _exuperyTile)
        {
            // Reached when either coordinate holds neither Tove nor Exupery. For example, Tove on
            // the first coordinate with the second empty returns here.
            return;
        }

        _triggeredTextPrompt = true;
        _textPrompt.TriggerEventsManually();
    }

    [ContextMenu("Reveal Sendak Trigger")]
    public void RevealSendakEndOfLevelTrigger()
    {
        _sendakEndOfLevelTile.GetComponent<PlayerBoundsTrigger>().enabled = true;
        StartCoroutine(DoEndOfLevelTriggerReveal());
    }

    private IEnumerator DoEndOfLevelTriggerReveal(float duration = 0.5f)
    {
        // Expects the trigger's visuals to be the tile's first child.
        var endOfLevelTriggerVisuals = _sendakEndOfLevelTile.transform.GetChild(0);

        var fromScale = Vector3.zero;
        var toScale = Vector3.one;

        float time = 0;
        while (time < duration)
        {
            // Scale grows linearly from zero. With the default 0.5 s, at 0.25 s the scale is 0.5
            // on each axis.
            var delta = time / duration;
            endOfLevelTriggerVisuals.localScale = Vector3.Lerp(fromScale, toScale, delta);

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The loop exits with the last delta below 1, so this snaps the visuals to full size.
        endOfLevelTriggerVisuals.localScale = toScale;
    }

    [ContextMenu("Partially Reveal Sendak")]
    public void StartRevealSendak()
    {
        // The partial and complete reveals pass the same offset and differ only in duration: 0.25
        // s here, the default 0.125 s below.
        StartCoroutine(RevealSendak(new Vector3(-0.5f, 0.125f, 0), 0.25f));
    }

    [ContextMenu("Complete Reveal Sendak")]
    public void CompleteRevealSendak()
    {
        StartCoroutine(RevealSendak(new Vector3(-0.5f, 0.125f, 0)));
    }

    private IEnumerator RevealSendak(Vector3 offset, float duration = 0.125f)
    {
        var startPosition = sendakVisualsBogey.localPosition;
        // The offset is added to the current local position, so calls stack. Partial followed by
        // complete moves the bogey by (-1, 0.25, 0) in total.
        var endPosition = startPosition + offset;

        float time = 0;
        while (time < duration)
        {
            var delta = time / duration;
            sendakVisualsBogey.localPosition = Vector3.Lerp(startPosition, endPosition, delta);

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        sendakVisualsBogey.localPosition = endPosition;
    }

    [ContextMenu("Unlock Sendak Tile")]
    public void UnlockSendakTile()
    {
        // Input is off while Sendak's state changes and the tiles refresh, then it is set to true
        // whatever its earlier value was.
        InputManager.Instance.AllowInteract = false;
        PlayerCharacterManager.Instance.sendak.runtimeTileReference.tileState = Tile.TileState.Movable;
        TileManager.Instance.RefreshTiles(true);
        InputManager.Instance.AllowInteract = true;
    }
}
