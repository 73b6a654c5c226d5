using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FMODUnity;

/// <summary>
/// This script is used to snap the scrollrect at level select to the nearest chapter element to the centre
/// of the screen, allowing for smooth level select navigation (very important).
/// </summary>
public class ScrollRectSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
    public int startIndex = 1;
    public InteractionManager.InteractionState movementState = InteractionManager.InteractionState.idle;
    public float flickMaxTime = 0.2f;
    [Range(0, 1)]public float flickMinDistance = 0.1f;
    [Range(0, 1)]public float bigFlickMinDistance = 0.55f;
    [Space]
    public StudioEventEmitter bgmEmitter;
    public string bgmChapterParameter = "Chapter Index";
    
    private ScrollRect _scrollRect;
    private int _targetPanel = 1;
    private float _startDragTime;
    private Vector2 _startDragPosition;
    private Vector2 _endDragPosition;
    private const float MovementDistanceMultiplier = 0.0075f;
    private PostProcessing _postProcessingComponent;

    private ChapterElement[] _chapterElements;

    private void Start()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _postProcessingComponent = Camera.main.GetComponent<PostProcessing>();

        // With no saved value, startIndex becomes 0. A saved n becomes n + 1.
        int? lastCompletedChapterIndex = SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted");

        //I know this looks like garbage but its to how the chapters are placed it needs a little offset
        //(Leave it override will error for some reason)
        startIndex = (lastCompletedChapterIndex + 1) ?? default;
        
        _chapterElements = new ChapterElement[_scrollRect.content.childCount];
        for (int i = 0; i < _scrollRect.content.childCount; i++)
        {
            // The first two children are not chapters. With startIndex 3, a child is locked when i
            // - 2 > 2, so children 0..4 stay interactable. With startIndex 0, children from 3 on
            // are locked.
            int childIndex = i - 2; //levels are offset by 2
            // Every content child is expected to carry a ChapterElement.
            _chapterElements[i] = _scrollRect.content.GetChild(i).GetComponent<ChapterElement>();

            CanvasGroup canvasGroup = _chapterElements[i].GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                if (childIndex > (startIndex > 0 ? startIndex-1:startIndex)) //+1 due to level preview being 0
                {
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                }
            }
        }
        
        // A delay above zero makes Initialize run on a later frame.
        Invoke(nameof(Initialize), Time.deltaTime);
    }
    private void Initialize()
    {
        // Shifts by one for the preview panel and clamps to a valid child. A factor of 1 jumps
        // straight to the panel.
        startIndex = Mathf.Clamp(startIndex+1, 0, _chapterElements.Length - 1); //Level preview will count
        _targetPanel = startIndex;
        LerpToTargetChild(_targetPanel, 1);
    }
    public void SetStartIndex(int index) { startIndex = index; } //Need this for some reason

    // Called when we click down on UI element:
    public void OnBeginDrag(PointerEventData eventData) {
        movementState = InteractionManager.InteractionState.moving;
        _startDragTime = Time.time;
        _startDragPosition = eventData.position; // The pixel position
    }

    // Called when drag just before mouse release:
    public void OnEndDrag(PointerEventData eventData) {
        _endDragPosition = eventData.position;

        // The big threshold is checked first, otherwise the smaller one would catch every big
        // flick. A left flick (pointer moving right, negative amount) lowers the index.
        if (IsLeftFlickGesture(bigFlickMinDistance)) {
            var previousTarget = _targetPanel;
            _targetPanel = GetClosestChild().GetSiblingIndex() - 5; // 5 chapters back
            // Do not snap to the level preview
            if (previousTarget > 1 && _targetPanel < 1) {
                _targetPanel = 1;
            }
        }
        else if (IsLeftFlickGesture(flickMinDistance)) {
            // Snap to the previous panel to the left:
            _targetPanel = GetClosestChild().GetSiblingIndex() - 1;
        }
        else if (IsRightFlickGesture(bigFlickMinDistance)) {
            _targetPanel = GetClosestChild().GetSiblingIndex() + 5; // 5 chapters forward
        }
        else if (IsRightFlickGesture(flickMinDistance)) {
            // Snap to the panel to the right:
            _targetPanel = GetClosestChild().GetSiblingIndex() + 1;
        }
		else {
            // Not a flick: snaps to the child nearest the viewport shifted by the drag amount.
            _targetPanel = GetClosestChild(GetFlickAmount()).GetSiblingIndex();
		}

        movementState = InteractionManager.InteractionState.idle;
    }

    private void Update()
    {
        UpdateBackgroundMusicChapterIndex();
        if (movementState == InteractionManager.InteractionState.idle)
            LerpToTargetChild(_targetPanel, Time.deltaTime / _scrollRect.decelerationRate);
    }

    /// <summary>
    /// The chapter index in the music is used to trigger when the track moves from one chapter to another.
    /// </summary>
    private void UpdateBackgroundMusicChapterIndex() {
        // Evaluated every frame, so the music follows the panel nearest the viewport.
        var index = GetClosestChild(GetFlickAmount()).GetSiblingIndex();
        bgmEmitter.SetParameter(bgmChapterParameter, index);
    }
    private void UnlockAllLevels()
    {
        Debug.Log("Unlocking all levels...");
        SaveDataManager.Instance.AddValue("LastNewChapterCompleted", 20, false);
        // Reloads the active scene so Start rereads the raised saved value.
        LevelManager.Instance.LoadScene(SceneManager.GetActiveScene().name, true);
    }

    // Is this a large left/right gesture?
    private bool IsFlickGesture(float flickDistance) {
        float swipeDistanceX = Screen.width;
        float swipeTime = Time.time - _startDragTime;
        // Both time and distance must pass. On a 1920 px screen, a 300 px drag in 0.15 s gives
        // 0.156: a small flick (> 0.1) but not a big one (> 0.55).
        float swipeProportion = Mathf.Abs(GetFlickAmount()) / swipeDistanceX;
        return swipeTime < flickMaxTime && swipeProportion > flickDistance;
    }
    private float GetFlickAmount() {
        // Positive when the pointer moved left.
        return _startDragPosition.x - _endDragPosition.x;
    }
    private bool IsLeftFlickGesture(float flickDistance) {
        return IsFlickGesture(flickDistance) && GetFlickAmount() < 0;
    }
    private bool IsRightFlickGesture(float flickDistance) {
        return IsFlickGesture(flickDistance) && GetFlickAmount() > 0;
    }

	public void LerpToTargetChild(int targetChildIndex, float time) {
		// Can't go less than zero or more than amount of children
		// note, 1 element is considered the level preview panel!
		targetChildIndex = Mathf.Clamp(targetChildIndex, 0, startIndex > 1 ? startIndex : startIndex + 1); 

		ChapterElement element = _chapterElements[targetChildIndex];

        Transform elementTransform = _scrollRect.content.GetChild(targetChildIndex);
        // The palette switches as soon as a panel is targeted, before the content arrives.
        if (element.chapterColorPalette != null) _postProcessingComponent.SetColorPalette(element.chapterColorPalette);
		RectTransform targetChild = (RectTransform) elementTransform;
		LerpToTargetChild(targetChild, time);
	}

    // Lerp to the assigned target child panel
    public void LerpToTargetChild(RectTransform targetChild, float time) {
        // Work out the position to shift in local space; the width
        // of the pivot point * the width of the target's size * -1
        float targetX = targetChild.anchoredPosition.x - (targetChild.sizeDelta.x * targetChild.pivot.x);
        // Anchored x minus width × pivot gives the child's left edge, negated to get the content
        // offset. For example, x 1200, width 400, pivot 0.5 gives edge 1000, so content moves
        // toward -1000.
        targetX *= -1;

        // Lerp to the target
        Vector2 newPosition = _scrollRect.content.anchoredPosition;
        newPosition.x = Mathf.Lerp(newPosition.x, targetX, time);
        _scrollRect.content.anchoredPosition = newPosition;
    }
    private RectTransform GetClosestChild(float movementDirection = 0) {
        // A virtual middle point of the scroll area
        Vector3 virtualMiddle = _scrollRect.viewport.position;
        // A 300 px drag shifts the probe 300 × 0.0075 = 2.25 units. Larger drags are capped at 5
        // units either way.
        movementDirection = Mathf.Clamp(movementDirection * MovementDistanceMultiplier, -5, 5);
        virtualMiddle += Vector3.right * movementDirection;
        var nearestValue = float.MaxValue;
        RectTransform nearestTransform = null;

        // Loop through all items and return closest one to middle
        for (var i = 0; i < _scrollRect.content.childCount; i++) {
            var child = (RectTransform) _scrollRect.content.GetChild(i);
            var distance = Vector3.Distance(child.position, virtualMiddle);
            // Strict less-than keeps the earlier child on ties. Returns null when there are no
            // children.
            if (distance < nearestValue) {
                nearestValue = distance;
                nearestTransform = child;
            }
        }

        return nearestTransform;
    }
}
