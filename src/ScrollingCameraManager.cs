/*
 * Moves a detached camera, and optionally scrubs a timeline, along a fixed path as the slowest
 * tracked piece of the level advances from a start point to an end point. Start hooks
 * TileManager's settled event and defers Init; Init builds the list of tracked tiles and places
 * the camera at once. Each settled report restarts a debounce coroutine that, once input, windows
 * and movement are idle, runs UpdateCameraPosition. That coroutine projects every tracked tile
 * onto the level line and takes the lowest fraction. Only when that fraction exceeds the last one
 * reached does it lock input, glide the camera and timeline there, and show any text whose
 * threshold has been passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class ScrollingCameraManager : MonoBehaviour
{
    [System.Serializable]
    public class TrackedPositions
    {
        public Transform transform;
        public RecordDataValue keyDataRecorder;
        public PlayerReflectionTile playerReflectionTile;

        public TrackedPositions(Transform transform, RecordDataValue keyDataRecorder, PlayerReflectionTile playerReflectionTile = null)
        {
            this.transform = transform;
            this.keyDataRecorder = keyDataRecorder;
            this.playerReflectionTile = playerReflectionTile;
        }
    }

    [System.Serializable]
    public class TextToDisplayAfterProgress
    {
        [Range(0f, 1f)] public float progress;
        public List<TextPrompt.TextBlock> textStrings;
        /// <summary>
        /// Set once the entry has been shown, so each entry is displayed at most once.
        /// </summary>
        public bool hasDisplayedText;
    }

    public Vector3 startOfLevel;
    public Vector3 endOfLevel;

    public Vector3 cameraStartPosition;
    public Vector3 cameraEndPosition;
    [Space] public Transform cameraTransform;
    public PlayableDirector playableDirector;

    [Space] public float transitionTime = 1f;
    public float waitTimeBeforeMovingCamera = .5f;

    [Space] public List<TextToDisplayAfterProgress> textStringsToDisplay = new List<TextToDisplayAfterProgress>();
    [Space] public List<TrackedPositions> trackedTransforms;

    public RevealText.ForceTextWindowCorner forceTextWindowCorner;

    [Space] public Vector2Int characterToReferToInTextCoords;
    private PlayerTile _mainCharacter;

    /// <summary>
    /// Starts at -1 so the first call always passes the progress check, even at a fraction of 0.
    /// </summary>
    private float _currPercent = -1;

    private bool _initialized;

    private IEnumerator _tilesStillSettledCoroutine;

    private InteractableInterfaceSystem.InteractableInterfaceElement _interfaceElement;

    void Start()
    {
        cameraTransform.SetParent(null);
        _mainCharacter = TileManager.Instance.GetTileAtGridPosition(characterToReferToInTextCoords) as PlayerTile;
        TileManager.Instance.CheckTilesAreSettled += OnTilesAreSettled;
        Invoke(nameof(Init), Time.deltaTime);
    }

    private void Init()
    {
        SetupInteractableInterface();

        trackedTransforms = GetTransformsToTrack();

        // A lerp time of 0 skips the glide loop, so the camera and timeline snap straight to the
        // starting progress.
        StartCoroutine(UpdateCameraPosition(0));

        _initialized = true;
    }

    private void SetupInteractableInterface()
    {
        _interfaceElement =
            InteractableInterfaceSystem.Instance.SetupScrollingCameraInteractable(forceTextWindowCorner);
        if (_mainCharacter != null)
        {
            _interfaceElement.fallbackCharacterName = _mainCharacter.characterName;
            _interfaceElement.fallbackCharacterPronoun = _mainCharacter.pronoun;
        }
        else
        {
            // With no player tile at characterToReferToInTextCoords, the name and pronoun come
            // from saved player data.
            _interfaceElement.fallbackCharacterName = SaveDataManager.Instance.GetParameterValue("PLAYER_NAME");
            _interfaceElement.fallbackCharacterPronoun = SaveDataManager.Instance.RetrievePlayerDefinedPronouns();
        }
    }

    private void OnTilesAreSettled(bool settled)
    {
        // Unsettled reports and reports arriving before Init has run are ignored.
        if (!settled || !_initialized) return;

        // Restarting on every settled report means the camera moves only after reports stop
        // arriving for waitTimeBeforeMovingCamera seconds.
        if (_tilesStillSettledCoroutine != null) StopCoroutine(_tilesStillSettledCoroutine);
        _tilesStillSettledCoroutine = CheckIfTilesStillSettled(waitTimeBeforeMovingCamera);
        StartCoroutine(_tilesStillSettledCoroutine);
    }

    private IEnumerator CheckIfTilesStillSettled(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        while (InputManager.Instance.IsInteracting())
        {
            yield return new WaitForEndOfFrame();
        }

        while (InteractableInterfaceSystem.Instance.IsAnyWindowVisible())
        {
            yield return new WaitForEndOfFrame();
        }

        // If the interaction state left idle during the waits, no move happens until a later
        // settled report.
        if (InteractionManager.Instance.movementState != InteractionManager.InteractionState.idle)
        {
            yield break;
        }

        StartCoroutine(UpdateCameraPosition(transitionTime));
    }

    private IEnumerator UpdateCameraPosition(float lerpTime)
    {
        float time = 0;
        var positionProgressPercent = GetPositionProgressPercent();

        // Progress only moves forward: an equal or lower fraction leaves the camera where it is.
        if (_currPercent < positionProgressPercent)
        {
            InputManager.Instance.AllowInteract = false;
            _currPercent = positionProgressPercent;

            // Vector3.Lerp clamps its factor to 0..1, so the target never passes
            // cameraEndPosition.
            var targetCameraPosition = Vector3.Lerp(cameraStartPosition, cameraEndPosition, positionProgressPercent);

            while (time < lerpTime)
            {
                time += Time.deltaTime;
                // Each step lerps from the current position rather than the start, so the motion
                // eases out; t reaches 1 once time passes lerpTime, e.g. with lerpTime 1 and 0.1 s
                // frames, after about ten steps.
                var t = time / lerpTime;

                //Using the playable director to update the timeline position progress
                if (playableDirector != null)
                {
                    var currentTime = (float)playableDirector.time;
                    var targetTime = (float)playableDirector.duration * positionProgressPercent;
                    playableDirector.time = Mathf.Lerp(currentTime, targetTime, t);
                    playableDirector.Evaluate();
                }

                cameraTransform.position = Vector3.Lerp(cameraTransform.position, targetCameraPosition, t);
                yield return new WaitForEndOfFrame();
            }


            // After the loop, the camera and timeline are set exactly on target, which also covers
            // a lerp time of 0.
            if (playableDirector != null)
            {
                playableDirector.time = positionProgressPercent * playableDirector.duration;
                playableDirector.Evaluate();
            }

            cameraTransform.position = targetCameraPosition;


            var thereIsTextToDisplay = HandleTextToDisplay();

            // Input stays locked while the window opened by HandleTextToDisplay is visible, then
            // one more frame passes before interaction is re-enabled.
            while (thereIsTextToDisplay && _interfaceElement.IsWindowVisible())
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

            InputManager.Instance.AllowInteract = true;
        }

        yield return null;
    }

    private float GetPositionProgressPercent()
    {
        // Returns float.MaxValue when no tracked tile counts, e.g. when every key recorder has
        // fired.
        var nearestProgressPercent = float.MaxValue;

        foreach (var trackedTransform in trackedTransforms)
        {
            // Example: with the player at 0.6 and an uncollected key at 0.4, the result is 0.4, so
            // the camera follows the tile furthest behind.
            var percent = PercentCoveredOnLine(startOfLevel, endOfLevel, trackedTransform.transform.position);

            if (trackedTransform.keyDataRecorder != null && trackedTransform.keyDataRecorder.hasBeenTriggered) continue;
            if (trackedTransform.playerReflectionTile != null &&
                !trackedTransform.playerReflectionTile.reflectionIsActive) continue;

            if (percent < nearestProgressPercent)
            {
                nearestProgressPercent = percent;
            }
        }

        return nearestProgressPercent;
    }

    private bool HandleTextToDisplay()
    {
        // Only the first unshown entry in list order at or below the reached fraction is shown per
        // move; others wait for a later move.
        var textToDisplay = textStringsToDisplay.FirstOrDefault(text =>
            text.hasDisplayedText == false && text.progress <= _currPercent);

        if (textToDisplay == null)
        {
            return false;
        }

        _interfaceElement.textWindow.revealText.SetupTextStrings(textToDisplay.textStrings);
        _interfaceElement.SetWindowVisibility(true);

        textToDisplay.hasDisplayedText = true;

        return true;
    }

    private static List<TrackedPositions> GetTransformsToTrack()
    {
        var list = new List<TrackedPositions>();

        // Player tiles and player reflection tiles are always tracked; any other tile only if it
        // has a RecordDataValue keyed "Key" or "Mirror".
        foreach (var tile in TileManager.Instance.allTiles)
        {
            switch (tile)
            {
                case PlayerTile _:
                    list.Add(new TrackedPositions(tile.tileTransform, null));
                    continue;
                case PlayerReflectionTile playerReflectionTile:
                    list.Add(new TrackedPositions(playerReflectionTile.tileTransform, null,
                        playerReflectionTile));
                    continue;
            }

            if (tile.GetComponent<RecordDataValue>() != null)
            {
                var recordDataValue = tile.GetComponent<RecordDataValue>();
                switch (recordDataValue.blackboardKey)
                {
                    case "Key":
                    case "Mirror":
                        list.Add(new TrackedPositions(tile.tileTransform, recordDataValue));
                        break;
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Projects pnt onto the segment and returns how far along it lies, from 0 at start to 1 at
    /// end. Example: start (0,0,0), end (10,0,0) and pnt (4,3,0) give a dot of 4 and a result of
    /// 0.4. Points before start clamp to 0 and points past end clamp to 1. Start and end are
    /// expected to differ, since the length is the divisor.
    /// </summary>
    private static float PercentCoveredOnLine(Vector3 start, Vector3 end, Vector3 pnt)
    {
        // Vector ab represents the line ab
        var ab = end - start;

        // Saves length of ab
        var abLength = ab.magnitude;

        // Normalizes ab
        ab.Normalize();

        // Check http://en.wikipedia.org/wiki/Dot_product for information on how to calculate dot product
        var dot = Vector3.Dot(pnt - start, ab);

        // Calculates the closest point on the line given the dot product of the line
        var cMax = Mathf.Clamp(dot, 0f, abLength);

        //Percent covered should run from 0 (start) to 1 (end)
        return cMax / abLength;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(startOfLevel, .25f);
        Gizmos.DrawWireSphere(endOfLevel, .25f);
        Gizmos.DrawLine(startOfLevel, endOfLevel);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(cameraStartPosition, .25f);
        Gizmos.DrawWireSphere(cameraEndPosition, .25f);
        Gizmos.DrawLine(cameraStartPosition, cameraEndPosition);

        Gizmos.color = Color.cyan;

        // One cyan sphere marks where the camera sits when each text entry becomes due.
        foreach (var textToDisplay in textStringsToDisplay)
        {
            Gizmos.DrawSphere(Vector3.Lerp(cameraStartPosition, cameraEndPosition, textToDisplay.progress), .5f);
        }
    }


    private void OnValidate()
    {
        // Copies each block's term into its name field whenever inspector values change.
        foreach (var textBlock in textStringsToDisplay.SelectMany(textToDisplay => textToDisplay.textStrings))
        {
            textBlock.name = textBlock.text.mTerm;
        }
    }
}
