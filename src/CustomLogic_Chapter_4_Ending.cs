/*
 * Runs the chapter's ending. Spleen objects are switched on and move toward the player tile while
 * a PlayableDirector is scrubbed by hand and the orthographic camera zooms toward the player and
 * tove. A text prompt then plays, and the door tile ends the level, with input locked during the
 * move and given back before the prompt. ShrinkSpleens, called separately, lerps a second palette
 * and shrinks the spleens and the player's visuals, and SetToveConfused swaps tove's visuals based
 * on which of two grid cells tove stands on. Every sequence reads the tiles and scene centre that
 * Start caches after its delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class CustomLogic_Chapter_4_Ending : MonoBehaviour
{
    public new Camera camera;
    public Vector2Int textTileCoords;
    public Vector2Int doorTileCoords;
    public List<Spleen> spleenComponentsToMoveTowardsPlayer;
    public PlayableDirector director;
    public float targetFov = 3f;
    public LerpColorPalettes_Timeline lerpColorPalettes_1;
    public LerpColorPalettes_Timeline lerpColorPalettes_2;

    public Transform toveConfused_Left;
    public Transform toveConfused_Right;
    public Transform toveBaseVisuals;
    public Vector2Int leftCoords;
    public Vector2Int rightCoords;

    private Transform _cameraTransform;
    private PlayerTile _playerTile;
    private PlayerTile _toveTile;
    private Tile _textTile;
    private Tile _doorTile;
    private Vector3 _sceneCentre;
    private float _startFov;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        _cameraTransform = camera.transform;
        _playerTile = PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference;
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _textTile = TileManager.Instance.GetTileAtGridPosition(textTileCoords);
        _doorTile = TileManager.Instance.GetTileAtGridPosition(doorTileCoords);
        
        var plane = new Plane(Vector3.up, Vector3.zero);
        var ray = new Ray(_cameraTransform.position, _cameraTransform.forward);
        plane.Raycast(ray, out var distance);
        // The scene centre is where the camera's forward ray meets the plane y = 0.
        // LerpCameraLookAt blends from it toward the characters.
        _sceneCentre = ray.GetPoint(distance);
    }

    [ContextMenu("Move Spleens to Player Tile")]
    public void TriggerMoveSpleensToPlayerTile()
    {
        StartCoroutine(MoveSpleensToPlayerTile());
    }

    public void ShrinkSpleens()
    {
        var paletteLerp = LerpPalette(lerpColorPalettes_2, 1.5f);
        StartCoroutine(paletteLerp);
        var spleenShrinkCoroutine = ShrinkSpleens(1.5f);
        StartCoroutine(spleenShrinkCoroutine);
    }

    [ContextMenu("Set Tove Confused")]
    public void SetToveConfused()
    {
        var toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        // Compares tile references, so the swap happens only if tove's runtime tile is the one at
        // leftCoords or rightCoords. Otherwise nothing changes.
        if (TileManager.Instance.GetTileAtGridPosition(leftCoords) == toveTile)
        {
            toveBaseVisuals.GetChild(0).gameObject.SetActive(false);
            toveConfused_Left.GetChild(0).gameObject.SetActive(true);
        }
        else if (TileManager.Instance.GetTileAtGridPosition(rightCoords) == toveTile)
        {
            toveBaseVisuals.GetChild(0).gameObject.SetActive(false);
            toveConfused_Right.GetChild(0).gameObject.SetActive(true);
        }
    }    

    private IEnumerator MoveSpleensToPlayerTile()
    {
        PlayerCharacterManager.Instance.SetEmotion_Tove("Worried");
        PlayerCharacterManager.Instance.SetEmotion_Player("Scared");

        // _startFov holds the orthographic size here, and targetFov is also used as an
        // orthographic size.
        _startFov = camera.orthographicSize;
        InputManager.Instance.AllowInteract = false;

        foreach (var component in spleenComponentsToMoveTowardsPlayer)
            component.gameObject.SetActive(true);

        // One frame passes after the spleens are activated before their biggestSpawnDelay values
        // are read.
        yield return new WaitForEndOfFrame();

        // Prepend(0) keeps Max from throwing on an empty list, giving 0 in that case. With delays
        // 0.5 and 1.2 the result is 1.2. The first palette lerps over this same time while this
        // coroutine waits.
        var longestSpleenSpawnDelay =
            spleenComponentsToMoveTowardsPlayer.Select(spleen => spleen.biggestSpawnDelay).Prepend(0).Max();

        var coroutine = LerpPalette(lerpColorPalettes_1, longestSpleenSpawnDelay);
        StartCoroutine(coroutine);

        yield return new WaitForSeconds(longestSpleenSpawnDelay);

        var longestSpleenMoveDuration = 0f;
        foreach (var spleen in spleenComponentsToMoveTowardsPlayer)
        {
            // Each spleen gets 2.7 to 3.3 s. The longest of these sets how long the timeline, zoom
            // and aim take below.
            var moveDuration = 3f * Random.Range(0.9f, 1.1f);
            var spleenMoveCoroutine = MoveSpleenToTarget(spleen, moveDuration);
            StartCoroutine(spleenMoveCoroutine);
            if (longestSpleenMoveDuration < moveDuration) longestSpleenMoveDuration = moveDuration;
        }

        if (director != null)
        {
            var changeCharacterExpression = false;
            float time = 0;
            while (time < longestSpleenMoveDuration)
            {
                time += Time.deltaTime;
                var t = time / longestSpleenMoveDuration;
                // The director is driven by hand: its time is mapped from t so the whole timeline
                // plays over the longest move, and Evaluate applies that frame.
                director.time = t * director.duration;
                director.Evaluate();
                LerpCameraLookAt(t);
                camera.orthographicSize = Mathf.Lerp(_startFov, targetFov, t);
                if (t > 0.5f && !changeCharacterExpression)
                {
                    PlayerCharacterManager.Instance.SetEmotion_Tove("Struggle");
                    PlayerCharacterManager.Instance.SetEmotion_Player("Determined");
                    changeCharacterExpression = true;
                }

                
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            yield return new WaitForSeconds(longestSpleenMoveDuration);
        }

        // Aim and size are snapped to their end values because the last frame can overshoot t = 1.
        LerpCameraLookAt(1);
        camera.orthographicSize = targetFov;

        InputManager.Instance.AllowInteract = true;

        var textPrompt = _textTile.GetComponent<TextPrompt>();
        textPrompt.TriggerEventsManually();
        // First throws if no interface element belongs to this prompt.
        var textPromptInterfaceElement = InteractableInterfaceSystem.Instance.interactableInterfaceElements
            .First(element => element.interactable == textPrompt);
        // wait until text prompt is gone
        while (textPromptInterfaceElement.IsWindowVisible())
            yield return new WaitForEndOfFrame();

        var doorTileInteractable = _doorTile.GetComponent<EndOfLevelInteractable>();
        doorTileInteractable.ToggleCanInteract(false);
        doorTileInteractable.EndLevel();
    }

    private void LerpCameraLookAt(float time)
    {
        var playerPos = _playerTile.tileTransform.position;
        var tovePos = _toveTile.tileTransform.position;
        // The aim target is the midpoint of the player and tove at height 0.5, shifted one unit
        // along the camera's right vector. Time 0 looks at the scene centre and time 1 at that
        // target.
        var targetPos = Vector3.Lerp(playerPos, tovePos, 0.5f);

        targetPos.y = 0.5f;
        targetPos += _cameraTransform.right;
        var lookPos = Vector3.Lerp(_sceneCentre, targetPos, time);

        _cameraTransform.LookAt(lookPos, Vector3.up);
    }

    private IEnumerator ShrinkSpleens(float lerpTime)
    {
        var time = 0f;
        var playerTileBogey = new GameObject("player tile bogey");
        playerTileBogey.transform.position = _playerTile.tileTransform.position;
        // Every child of the player tile transform is moved under a new object placed at the
        // tile's position. The loop walks backwards because each SetParent removes a child and
        // shifts later indices. Scaling that object then shrinks the player's visuals toward the
        // tile position.
        for (var i = _playerTile.tileTransform.childCount - 1; i >= 0; i--)
            _playerTile.tileTransform.GetChild(i).SetParent(playerTileBogey.transform);

        while (time < lerpTime)
        {
            time += Time.deltaTime;
            var t = time / lerpTime;
            var lerpedScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
            foreach (var spleen in spleenComponentsToMoveTowardsPlayer)
                spleen.transform.localScale = lerpedScale * 0.8f;
            playerTileBogey.transform.localScale = lerpedScale;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator MoveSpleenToTarget(Spleen spleen, float duration)
    {
        var time = 0f;
        var startPosition = spleen.transform.position;
        while (time < duration)
        {
            time += Time.deltaTime;
            var t = time / duration;
            // The target is 80% of the way from the spleen's start to the player tile, recomputed
            // each frame. With the start at (0,0,0) and the player at (10,0,0), the target is
            // (8,0,0), so at t = 0.5 the spleen is at (4,0,0).
            var targetPosition = Vector3.Lerp(startPosition, _playerTile.tileTransform.position, 0.8f);
            spleen.transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            yield return new WaitForEndOfFrame();
        }
    }

    private static IEnumerator LerpPalette(LerpColorPalettes_Timeline palettesLerper, float lerpTime)
    {
        // The lerper is enabled only while this loop runs serializedTime from about 0 up to 1,
        // then disabled.
        palettesLerper.enabled = true;
        var time = 0f;
        while (time < lerpTime)
        {
            time += Time.deltaTime;
            var t = time / lerpTime;
            palettesLerper.serializedTime = t;
            yield return new WaitForEndOfFrame();
        }

        palettesLerper.enabled = false;
    }
}
