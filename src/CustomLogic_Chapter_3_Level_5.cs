/*
 * Runs this level's end cutscene. After a short start delay it caches the player, tove, door and
 * text-prompt tiles, the spleen tiles, and the camera's starting field of view and aim point.
 * TriggerEndOfLevelSequence then enables the Spleen components on spleen tiles that are not
 * raised. Over three seconds it turns the perspective camera from the level centre toward
 * cameraZoomTarget, narrows its field of view and advances a colour palette lerp, setting
 * character faces and firing a text prompt along the way. TriggerDoorOpenEvent ends the level
 * through the door tile.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomLogic_Chapter_3_Level_5 : MonoBehaviour
{
    public new Camera camera;
    public float targetFov;
    public Vector3 cameraZoomTarget;
    public LerpColorPalettes_Timeline lerpColorPalettes;
    public Vector2Int doorCoords;
    public Vector2Int endOfLevelTextPromptTile;
    public List<Vector2Int> spleenCoords;

    private readonly List<Tile> _spleenTiles = new List<Tile>();
    private PlayerTile _playerTile;
    private PlayerTile _toveTile;
    private Tile _doorTile;
    private Tile _endOfLevelTextPromptTile;
    private const float ZOOM_TIME = 3f;
    private float _startFov;
    private Vector3 _levelCentre;
    private Transform _cameraTransform;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);

        _playerTile = PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference;
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _doorTile = TileManager.Instance.GetTileAtGridPosition(doorCoords);
        _endOfLevelTextPromptTile = TileManager.Instance.GetTileAtGridPosition(endOfLevelTextPromptTile);
        foreach (var spleenTile in spleenCoords.Select(coord =>
                     TileManager.Instance.GetTileAtGridPosition(coord)))
            _spleenTiles.Add(spleenTile);

        _startFov = camera.fieldOfView;
        _cameraTransform = camera.transform;
        
        // The level centre is where the camera's forward ray meets the horizontal plane y = 0.
        // LerpCameraLookAt starts its aim from this point.
        var plane = new Plane(Vector3.up, Vector3.zero);
        var ray = new Ray(_cameraTransform.position, _cameraTransform.forward);
        plane.Raycast(ray, out var distance);
        _levelCentre = ray.GetPoint(distance);
    }

    [ContextMenu("Trigger end of level sequence")]
    public void TriggerEndOfLevelSequence()
    {
        var coroutine = EndOfLevelSequence();
        StartCoroutine(coroutine);
    }

    private IEnumerator EndOfLevelSequence()
    {
        foreach (var spleen in _spleenTiles)
            if (spleen.tileState != Tile.TileState.Raised)
            {
                var spleenComponent = spleen.tileTransform.GetComponentInChildren<Spleen>();
                if (spleenComponent == null)
                    Debug.LogError($"no spleen component on Spleen Tile with name {spleen.name}", spleen.gameObject);
                else
                    spleenComponent.enabled = true;
            }

        var textPromptTriggered = false;
        var facesSet = false;

        var time = 0f;
        while (time < ZOOM_TIME)
        {
            time += Time.deltaTime;
            var t = time / ZOOM_TIME;

            LerpCameraLookAt(t);
            camera.fieldOfView = Mathf.Lerp(_startFov, targetFov, t);
            lerpColorPalettes.serializedTime = t;

            // The two flags make each event fire once. With ZOOM_TIME 3, faces change once t
            // passes 0.1 (about 0.3 s in), and the prompt fires once t passes 0.3 (about 0.9 s
            // in).
            if (t > 0.1f && facesSet == false)
            {
                PlayerCharacterManager.Instance.tove.face.SetEmotion("Worried");
                PlayerCharacterManager.Instance.playerCharacter.face.SetEmotion("Scared");
                PlayerCharacterManager.Instance.reflectionCharacter.face.SetEmotion("Scared");
                facesSet = true;
            }

            if (t > 0.3f && textPromptTriggered == false)
            {
                _endOfLevelTextPromptTile.GetComponent<TextPrompt>().TriggerEventsManually();
                textPromptTriggered = true;
            }

            yield return new WaitForEndOfFrame();
        }

        // The final frame can leave t above 1, so field of view and palette time are set to their
        // exact end values.
        camera.fieldOfView = targetFov;
        lerpColorPalettes.serializedTime = 1f;
    }

    private void LerpCameraLookAt(float time)
    {
        var cameraFocus = Vector3.Lerp(_levelCentre, cameraZoomTarget, time);
        _cameraTransform.LookAt(cameraFocus, Vector3.up);
    }

    public void TriggerDoorOpenEvent()
    {
        // Ends the level first, then turns off further interaction on the door.
        _doorTile.GetComponent<EndOfLevelInteractable>().EndLevel();
        _doorTile.GetComponent<EndOfLevelInteractable>().ToggleCanInteract(false);
    }

    private void OnDrawGizmosSelected()
    {
        // Editor only: marks the zoom target with a sphere while this object is selected.
        Gizmos.DrawSphere(cameraZoomTarget, 0.5f);
    }
}
