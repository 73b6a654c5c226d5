/*
 * Runs an unplug scene. Start resets the fade quad's pinhole, then after 0.1 s caches the
 * character manager, two text prompts and the end-of-level interactable, and subscribes to tile
 * settling. On each settle, the unplug prompt is enabled only while Tove or Sendak holds every
 * end-of-level trigger coordinate. UnplugSequence blocks input, plays the unplug animation, starts
 * the spleen timeline, fades the tubes, swaps Sendak with the tile at (16,0), and finally fires
 * the end-of-sequence prompt. The fades write shared materials, so OnDisable puts their properties
 * back.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class CustomLogic_Chapter_13_Level_7 : MonoBehaviour
{
    public Camera camera;
    
    [Space]
    public Animator unplugAnimator;
    
    public PlayableDirector spleenDisappearSequenceDirector;

    [Space]
    public Vector2Int unplugTextTileCoords;
    public Vector2Int endOfSequenceTextTileCoords;

    [Space]
    public MeshRenderer spleenTubeMaterialRenderer;
    public Material spleenTubeMaterial;
    public MeshRenderer fadeQuadRenderer;
    
    private PlayerCharacterManager _playerCharacterManager;
    private EndOfLevelInteractable _endOfLevelInteractable;

    private Tile _unplugTextTile;
    private Tile _endOfSequenceTextTile;
    
    private TextPrompt _unplugTextPrompt;
    private TextPrompt _endOfSequenceTextPrompt;

    [ContextMenu("Play Wobble Plug Animation")]
    public void PlayWobblePlugAnimation()
    {
        unplugAnimator.SetInteger("UnplugSequence", 1);
    }
    
    [ContextMenu("Play Unplug Animation")]
    public void PlayUnplugAnimation()
    {
        StartCoroutine(UnplugSequence());
    }
    
    private IEnumerator UnplugSequence()
    {
        InputManager.Instance.AllowInteract = false;
        _playerCharacterManager.tove.face.SetEmotion("Normal");
        unplugAnimator.SetInteger("UnplugSequence", 2);
        
        // The fraction of normalizedTime is polled on each fixed step until the current state on
        // layer 0 is at least 99% through its cycle.
        while(unplugAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1 < 0.99f) 
        {
            yield return new WaitForFixedUpdate();
        }
        
        spleenDisappearSequenceDirector.Play();

        // The tube fade starts 1 s into the timeline and runs alongside it.
        yield return new WaitForSeconds(1f);
        
        var coroutine = FadeOutSpleenTubes(3f);
        StartCoroutine(coroutine);
        
        // Swap position of Sendak with other tile
        var sendakTile = _playerCharacterManager.sendak.runtimeTileReference;
        // World positions and gridPosition are both swapped so the visuals and the grid data agree
        // before RefreshTiles re-reads them.
        var swapTile = TileManager.Instance.GetTileAtGridPosition(new Vector2Int(16, 0));
        (sendakTile.tileTransform.position, swapTile.tileTransform.position) =
            (swapTile.tileTransform.position, sendakTile.tileTransform.position);
        (sendakTile.gridPosition, swapTile.gridPosition) = (swapTile.gridPosition, sendakTile.gridPosition);

        TileManager.Instance.RefreshTiles(true);

        _playerCharacterManager.tove.face.SetEmotion("Happy");
        _playerCharacterManager.reflectionCharacter.face.SetEmotion("Happy");

        // This wait starts 1 s after Play, so input returns and the prompt fires 1 s before the
        // timeline ends. For a 10 s timeline that is 9 s after Play.
        yield return new WaitForSeconds((float)spleenDisappearSequenceDirector.duration - 2f);
        
        InputManager.Instance.AllowInteract = true;
        _endOfSequenceTextPrompt.TriggerEventsManually();
    }

    private IEnumerator FadeOutSpleenTubes(float duration)
    {
        float time = 0;
        spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_AlphaToCoverage", 0); // Workaround for alpha cutoff flicker
        
        while (time < duration)
        {
            var delta = time / duration;
            
            // Writing to sharedMaterial changes every renderer using that material. Opacity is 0.5
            // halfway through the 3 s fade.
            spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_Opacity", 1 - delta);
            
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_AlphaToCoverage", 1); // Workaround for alpha cutoff flicker
        spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_Opacity", 0);
    }

    [ContextMenu("Play De-Spleen Sequence")]
    public void PlayDeSpleenSequence()
    {
        StartCoroutine(DeSpleenSequence());
    }

    IEnumerator DeSpleenSequence()
    {
        spleenDisappearSequenceDirector.Play();
        // Once the director stops, a click on the end prompt's button is simulated.
        while(spleenDisappearSequenceDirector.state == PlayState.Playing)
        {
            yield return new WaitForEndOfFrame();
        }
        _endOfSequenceTextPrompt.interfaceElement.button.buttonComponent.onClick.Invoke();
    }

    public void LookAtTove()
    {
        var coroutine = DoLookAtTove(6f, 0.75f);
        StartCoroutine(coroutine);
    }

    private IEnumerator DoLookAtTove(float duration, float zoomMultiplier)
    {
        // Tove's look-at waits for the spleen timeline to finish; if it isn't playing, the move
        // starts at once.
        while (spleenDisappearSequenceDirector.state == PlayState.Playing)
        {
            yield return new WaitForEndOfFrame();
        }
        
        var tovePosition = new Vector3(9.5f, 0.5f, 12.5f);

        var cameraTransform = camera.transform;
        // The gaze moves from a point 10 units ahead to a fixed world point. The field of view
        // scales by the multiplier, for example 60 to 45 at 0.75. Nothing is assigned after the
        // loop, so the last delta applied is just under 1.
        var cameraStartDirection = cameraTransform.position + cameraTransform.forward * 10;
        var cameraStartFov = camera.fieldOfView;
        var cameraTargetFov = cameraStartFov * zoomMultiplier;
        
        float time = 0;
        while (time < duration)
        {
            var delta = time / duration;
            cameraTransform.LookAt(Vector3.Lerp(cameraStartDirection, tovePosition, delta));
            camera.fieldOfView = Mathf.Lerp(cameraStartFov, cameraTargetFov, delta);
            
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator Start()
    {
        // The pinhole is set before the delay, so it is already in place on the first frames.
        fadeQuadRenderer.sharedMaterial.SetFloat("_PinholeSize", 1);
        
        yield return new WaitForSeconds(0.1f);
        _playerCharacterManager = PlayerCharacterManager.Instance;

        _unplugTextTile = TileManager.Instance.GetTileAtGridPosition(unplugTextTileCoords);
        _unplugTextPrompt = _unplugTextTile.GetComponent<TextPrompt>();

        _endOfSequenceTextTile = TileManager.Instance.GetTileAtGridPosition(endOfSequenceTextTileCoords);
        _endOfSequenceTextPrompt = _endOfSequenceTextTile.GetComponent<TextPrompt>();

        // This throws if allTiles is empty. It searches below the parent of the first tile's
        // transform.
        _endOfLevelInteractable = TileManager.Instance.allTiles[0].tileTransform.parent.GetComponentInChildren<EndOfLevelInteractable>();

        TileManager.Instance.CheckTilesAreSettled += OnTilesSettled;
    }

    private void OnDisable()
    {
        spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_Opacity", 1);
        spleenTubeMaterialRenderer.sharedMaterial.SetFloat("_AlphaToCoverage", 1);
        fadeQuadRenderer.sharedMaterial.SetFloat("_PinholeSize", 1);
    }

    void OnTilesSettled(bool settled)
    {
        if (!settled)
        {
            return;
        }

        bool charactersOnEndOfLevelTiles = true;
        // Every trigger coordinate must hold Tove or Sendak. Any other tile there clears the flag.
        foreach (var tileAtCoord in _endOfLevelInteractable.endOfLevelTriggerCoords.Select(coord => TileManager.Instance.GetTileAtGridPosition(coord)))
        {
            if (tileAtCoord != _playerCharacterManager.tove.runtimeTileReference &&
                tileAtCoord != _playerCharacterManager.sendak.runtimeTileReference)
            {
                charactersOnEndOfLevelTiles = false;
            }
        }

        // The toggle runs on every settle, so a character leaving a coordinate disables the prompt
        // again.
        _unplugTextPrompt.ToggleCanInteract(charactersOnEndOfLevelTiles);
    }
}
