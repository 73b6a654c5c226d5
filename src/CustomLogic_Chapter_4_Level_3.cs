/*
 * Handles a leaf hand-over scene and a camera zoom on the player and tove. After a short delay,
 * Start caches both characters' tiles, the scene centre and the camera, and subscribes to
 * TileManager's settle event. The first time tiles settle with the player on the button cell, the
 * floor leaves are hidden and the held leaves shown. The context-menu methods toggle single
 * leaves. Each zoom method stops any running zoom before starting its own, so zoom in and zoom out
 * never run together.
 */
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_4_Level_3 : MonoBehaviour
{
    public new Camera camera;
    public float zoomTime = 3f;
    public float targetFov = 3f;
    public Vector3 targetOffset;
    [Header("Leaf Grabbing Elements")]
    public Vector2Int buttonCoords;
    public Transform floorLeaf_1;
    public Transform floorLeaf_2;
    [Space]
    public Transform playerHeldLeaf_1;
    public Transform playerHeldLeaf_2;
    public Transform toveLeaf;

    private PlayerTile _tove;
    private PlayerTile _player;
    private bool _pickedUpLeavesFromFloor;

    private Vector3 _sceneCentre;
    private float _startFov;
    private Transform _cameraTransform;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        _tove = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _player = PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference;
        // Centre of the grid at height 0.25: a grid of 8 by 6 gives (4, 0.25, 3).
        _sceneCentre = new Vector3(TileManager.Instance.gridSize.x / 2f, 0.25f, TileManager.Instance.gridSize.y / 2f);
        _cameraTransform = camera.transform;

        TileManager.Instance.CheckTilesAreSettled += OnTilesSettled;
    }

    private void OnTilesSettled(bool settled)
    {
        // Ignores unsettled checks, any check after the first pickup, and any settle where the
        // tile at buttonCoords is not the player's tile.
        if (!settled || _pickedUpLeavesFromFloor ||
            TileManager.Instance.GetTileAtGridPosition(buttonCoords) != _player) return;

        PlayerCharacterManager.Instance.SetEmotion_Player("Normal");
        floorLeaf_1.gameObject.SetActive(false);
        floorLeaf_2.gameObject.SetActive(false);
        playerHeldLeaf_1.gameObject.SetActive(true);
        playerHeldLeaf_2.gameObject.SetActive(true);
        _pickedUpLeavesFromFloor = true;
    }

    [ContextMenu("Show Player One Leaf")]
    public void DisplayPlayerHoldsOneLeaf()
    {
        playerHeldLeaf_2.gameObject.SetActive(false);
    }

    [ContextMenu("Show Tove Leaf")]
    public void DisplayToveHoldsLeaf()
    {
        toveLeaf.gameObject.SetActive(true);
    }

    [ContextMenu("start zoom in")]
    public void StartZoomIn()
    {
        StopAllCoroutines();
        StartCoroutine(ZoomInSequence());
    }

    [ContextMenu("start zoom out")]
    public void EndZoomIn()
    {
        StopAllCoroutines();
        StartCoroutine(ZoomOutSequence());
    }

    private IEnumerator ZoomInSequence()
    {
        InputManager.Instance.AllowInteract = false;
        // ZoomOutSequence returns to the size captured here, so a zoom out expects a zoom in to
        // have run first.
        _startFov = camera.orthographicSize;
        float time = 0;
        while (time < zoomTime)
        {
            time += Time.deltaTime;
            var t = time / zoomTime;
            LerpCameraLookAt(t);
            camera.orthographicSize = Mathf.Lerp(_startFov, targetFov, t);
            yield return new WaitForEndOfFrame();
        }

        LerpCameraLookAt(1);
        camera.orthographicSize = targetFov;
    }

    private IEnumerator ZoomOutSequence()
    {
        // Starts from the current size, so a zoom out that interrupts a zoom in shrinks back from
        // wherever the size had reached.
        var currFov = camera.orthographicSize;
        float time = 0;
        while (time < zoomTime)
        {
            time += Time.deltaTime;
            var t = time / zoomTime;
            LerpCameraLookAt(1 - t);
            camera.orthographicSize = Mathf.Lerp(currFov, _startFov, t);
            yield return new WaitForEndOfFrame();
        }

        LerpCameraLookAt(0);
        camera.orthographicSize = _startFov;
    }

    private void LerpCameraLookAt(float time)
    {
        var playerPos = _player.tileTransform.position;
        var tovePos = _tove.tileTransform.position;
        var targetPos = Vector3.Lerp(playerPos, tovePos, 0.5f);

        targetPos.y = 0.5f;
        // targetOffset shifts the aim point away from the midpoint at height 0.5. Time 0 aims at
        // the scene centre and time 1 at that point.
        targetPos += targetOffset;
        var lookPos = Vector3.Lerp(_sceneCentre, targetPos, time);

        _cameraTransform.LookAt(lookPos, Vector3.up);
    }
}
