/*
 * Scrubs a timeline to move the camera according to which trigger volume Tove stands in. After 0.1
 * s, Start finds Tove's tile, builds each area's bounds, sets up a scrolling-camera text window,
 * evaluates the director, and marks itself ready. Each settle restarts a delayed check. If
 * movement is idle, the check finds the first active area containing Tove and blends director time
 * to that area's share of the timeline. It then shows the area's text and keeps input blocked
 * until the window closes. A separate trigger picks a post-processing palette from the saved
 * season.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class CustomLogic_Chapter_15 : MonoBehaviour
{
    public PlayableDirector director;
    public List<CameraArea> triggerVolumes;

    [Space]
    public Vector2Int characterCoords;
    public float transitionTime = 1f;
    public float waitTimeBeforeMovingCamera = 0.25f;

    [Space]
    public ColorPaletteScriptableObject startPalette;
    public ColorPaletteScriptableObject springPalette;
    public ColorPaletteScriptableObject summerPalette;
    public ColorPaletteScriptableObject autumnPalette;
    public ColorPaletteScriptableObject winterPalette;
    
    private PlayerTile _toveTile;
    private Transform _toveTransform;

    private bool _initialized;

    private IEnumerator _tilesStillSettledCoroutine;

    private InteractableInterfaceSystem.InteractableInterfaceElement _interfaceElement;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        _toveTile = TileManager.Instance.GetTileAtGridPosition(characterCoords) as PlayerTile;
        
        if (_toveTile != null)
        {
            _toveTransform = _toveTile.tileTransform;
        }
        
        TileManager.Instance.CheckTilesAreSettled += OnTilesAreSettled;

        foreach (var area in triggerVolumes)
        {
            // Bounds are built once, using world position as the centre and localScale as the
            // size. Later moves of a volume are not picked up.
            area.bounds = new Bounds(area.triggerVolume.position, area.triggerVolume.localScale);
        }
        
        _interfaceElement = InteractableInterfaceSystem.Instance.SetupScrollingCameraInteractable(RevealText.ForceTextWindowCorner.DontForce);
        // Applying the current director time here puts the camera in the timeline's pose before
        // any move.
        director.Evaluate();
        _initialized = true;
    }

    [ContextMenu("Activate Season Palette")]
    public void ActivateSeasonPalette()
    {
        StartCoroutine(ChangePalette());
    }

    IEnumerator ChangePalette()
    {
        SetTextWindowCornerTopRight();
        
        // The starting blend speed is restored 3.5 s after the switch.
        float startBlendSpeed = PostProcessing.Instance.blendSpeedInSeconds;
        PostProcessing.Instance.SetBlendSpeed(3);

        // A missing value counts as 0, which gives spring. Any value outside 0 to 3 keeps the
        // current palette.
        var season = SaveDataManager.Instance.CheckSavedInt("PLAYER_SEASON") ?? 0;
        
        ColorPaletteScriptableObject colorPaletteScriptableObject = season switch
        {
            0 => springPalette,
            1 => summerPalette,
            2 => autumnPalette,
            3 => winterPalette,
            _ => PostProcessing.Instance.colorPalette
        };
        PostProcessing.Instance.SetColorPalette(colorPaletteScriptableObject);
        
        yield return new WaitForSeconds(3.5f);
        PostProcessing.Instance.SetBlendSpeed(startBlendSpeed);
    }

    public void SetTextWindowCornerTopRight()
    {
        _interfaceElement.textWindow.revealText.forceTextWindowCorner = RevealText.ForceTextWindowCorner.TopRight;
    }

    private void OnTilesAreSettled(bool settled)
    {
        if (!settled || !_initialized)
        {
            return;
        }

        if (_toveTransform == null)
        {
            return;
        }

        // Restarting the check means only the latest settle counts, and the wait always runs from
        // that settle.
        if (_tilesStillSettledCoroutine != null)
        {
            StopCoroutine(_tilesStillSettledCoroutine);
        }
        
        _tilesStillSettledCoroutine = CheckIfTilesStillSettled(waitTimeBeforeMovingCamera);
        StartCoroutine(_tilesStillSettledCoroutine);
    }

    private IEnumerator CheckIfTilesStillSettled(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        // Gives up if movement started again during the wait.
        if (InteractionManager.Instance.movementState != InteractionManager.InteractionState.idle)
        {
            yield break;
        }
        
        // When volumes overlap, list order decides, and inactive volumes are skipped.
        var targetArea = triggerVolumes.FirstOrDefault(area => area.bounds.Contains(_toveTransform.position) && area.triggerVolume.gameObject.activeSelf);
        if (targetArea == null)
        {
            yield break;
        }

        var coroutine = LerpDirectorToPercent(targetArea);
        StartCoroutine(coroutine);
    }

    private IEnumerator LerpDirectorToPercent(CameraArea area)
    {
        InputManager.Instance.AllowInteract = false;
        
        float time = 0;
        var from = (float)director.time;
        // Example: a 20 s timeline with a percent of 0.25 blends from the current time toward 5 s.
        var to = (float)director.duration * area.timelinePercent;
        
        while (time < transitionTime)
        {
            // Time grows before delta is computed, so the first frame already moves forward.
            // Mathf.Lerp clamps the last delta when it goes past 1.
            time += Time.deltaTime;
            var delta = time / transitionTime;
                
            director.time = Mathf.Lerp(from, to, delta);
            director.Evaluate();
                
            yield return new WaitForEndOfFrame();
        }
        
        // This sets the exact target in double precision after the blend.
        director.time = director.duration * area.timelinePercent;
        director.Evaluate();
        
        HandleTextToDisplay(area);

        // With no text the window is not opened here, so input returns at once unless the window
        // was already showing.
        while (_interfaceElement.IsWindowVisible())
        {
            yield return new WaitForEndOfFrame();
        }
        
        InputManager.Instance.AllowInteract = true;
    }

    private void HandleTextToDisplay(CameraArea area)
    {
        // An area with an empty text list shows no window.
        if (area.textStrings.Count <= 0)
        {
            return;
        }
            
        _interfaceElement.textWindow.revealText.SetupTextStrings(area.textStrings);
        _interfaceElement.SetWindowVisibility(true);
        area.hasDisplayedText = true;
    }

    private void OnValidate()
    {
        // In the editor, each text block's name is set from its text's mTerm.
        foreach (var textString in triggerVolumes.SelectMany(area => area.textStrings))
        {
            textString.name = textString.text.mTerm;
        }
    }

    private void OnDrawGizmos()
    {
        // Each active volume is drawn as a translucent orange box plus a flat white outline of its
        // footprint at its centre height.
        foreach (var area in triggerVolumes.Where(area => area.triggerVolume != null && area.triggerVolume.gameObject.activeSelf)) {
            var position = area.triggerVolume.position;
            var scale = area.triggerVolume.localScale;
            
            Gizmos.color = new Color(1, 0.5f, 0.25f, 0.25f);
            Gizmos.DrawCube(position, scale);
            
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube(position, new Vector3(scale.x, 0, scale.z));
        }
    }

    /// <summary>
    /// Holds one serialized camera area. Its bounds are filled in by Start and, like
    /// hasDisplayedText, hidden from the inspector.
    /// </summary>
    [Serializable]
    public class CameraArea
    {
        public Transform triggerVolume;

        /// <summary>
        /// This is a fraction of director.duration, not a time in seconds.
        /// </summary>
        [Range(0, 1)]
        public float timelinePercent;

        public List<TextPrompt.TextBlock> textStrings;

        [HideInInspector]
        public bool hasDisplayedText;
        
        [HideInInspector]
        public Bounds bounds;
    }
}
