/*
 * Locks chapter buttons on the title screen against saved progress and records the topmost
 * unlocked one on the shared title screen logic. Clicking a button starts the chapter load through
 * that logic. When a button gains focus, its navigation is rewired so that moving up or down never
 * lands on a locked button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomLogic_Beta_ChapterSelectButton : MonoBehaviour, ISelectHandler
{
    public CustomLogic_Beta_TitleScreen titleScreenLogic;
    public SceneReference sceneToLoad;
    public int chapterIndex = -1;
    public Button thisButton;
    void Start ()
    {
        // -1 means no index was set in the Inspector, so the button's position among its siblings
        // becomes the chapter index, with the first child as chapter 0.
        if(chapterIndex == -1) {
            chapterIndex = transform.GetSiblingIndex();
        }

        Invoke("CheckIfChapterUnlocked", .2f);
    }

    void CheckIfChapterUnlocked ()
    {
        var lastNewChapterCompleted = SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted");
        // With no saved value the count is 0, so only chapter index 0 can stay unlocked; a saved 2
        // leaves indexes 0 to 2 open and locks 3.
        int chapterNumber = lastNewChapterCompleted ?? 0;

        // This can only turn a button off: one that is already non-interactable stays so whatever
        // the save says.
        if (thisButton.interactable) {
            thisButton.interactable = chapterNumber >= chapterIndex;    
        }

        // The unlocked button nearest the top of the list is the one chapter select focuses first.
        var firstPlayable = titleScreenLogic.firstPlayableChapterInList;
        if(thisButton.interactable && (firstPlayable == null || firstPlayable.transform.GetSiblingIndex() > transform.GetSiblingIndex())) {
            titleScreenLogic.firstPlayableChapterInList = thisButton;
        }
    }

    public void LoadScene ()
    {
        // The coroutine runs on the title screen object, not on this button.
        titleScreenLogic.StartCoroutine(titleScreenLogic.LoadChapter(sceneToLoad));
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Navigation is a struct, so nav and navOnLeft are copies, and only the assignments at the
        // end apply the changes.
        var nav = thisButton.navigation;
        var selectableLeft = nav.selectOnLeft;
        var selectableDown = nav.selectOnDown;

        if(selectableDown != null && !selectableDown.interactable)
        {
            nav.selectOnDown = selectableLeft;
        }

        var selectableUp = nav.selectOnUp;
        if(selectableUp != null && !selectableUp.interactable)
        {
            nav.selectOnUp = selectableLeft;
        }

        // The left neighbour's up, down and right all point back at this button, so leaving it in
        // those directions returns here.
        var navOnLeft = selectableLeft.navigation;
        navOnLeft.selectOnUp = thisButton;
        navOnLeft.selectOnDown = thisButton;
        navOnLeft.selectOnRight = thisButton;

        thisButton.navigation = nav;
        selectableLeft.navigation = navOnLeft;
    }
}
