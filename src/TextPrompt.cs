using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using I2.Loc;
using UnityEngine.Events;

/// <summary>
/// Displays a physically placed, interactable text prompt.
/// </summary>
public class TextPrompt : Interactable
{
    [System.Serializable]
    public class TextBlock
    {
        public enum Append
        {
            NewTextBlock,
            AppendToPreviousBlock,
            AppendToPreviousBlockAddNewLine
        }

        public enum CanTapThroughText
        {
            CanTapThrough,
            PreventTapThrough
        }

        public enum WhenToExecuteCustomEvents
        {
            StartOfTextBlock,
            EndOfTextBlock,
            OnForwardText
        }
        
        [HideInInspector] public string name;
        public Append appendToPreviousBlock;
        [Space] public LocalizedString text;
        [Tooltip("(note: this preview will not edit the actual content of the text string, it is just for previewing)")]
        [TextArea] public string textPreview;
        public List<LocalizedString> alternativeTextStrings;
        public CanTapThroughText canTapThroughText;
        [Space] public WhenToExecuteCustomEvents executeSfxAt;
        [EventRef]public string audioEvent;
        [Space] public WhenToExecuteCustomEvents executeEventsAt;
        public UnityEvent customEventsToExecute;
    }
    
    [Space]
    public bool recordTextDisplayedInScene;
    public List<TextBlock> textStrings;
    public UnityEvent eventsToTriggerWhenTextEnds;
    
    public override void Start()
    {
        // Prompts triggered at level load are always recorded, so the saved check below shows them
        // only once across sessions.
        if (howToTriggerInteractable == HowToTriggerInteractable.AtLevelLoad)
        {
            recordTextDisplayedInScene = true;
        }
        
        // Check for saved data of this text prompt - if this has been triggered the scene removes it
        if (recordTextDisplayedInScene)
        {
            // The key uses only gameObject.name, so same-named prompts in different scenes share
            // one record. RecordTextDisplayed must write exactly this string.
            bool? textPromptHasBeenDisplayed = SaveDataManager.Instance.CheckSavedBool($"SceneData_{gameObject.name} - text displayed");
            // Only a saved true skips the prompt. Returning before base.Start leaves it with no
            // interface element and no settle subscription.
            if (textPromptHasBeenDisplayed != null && textPromptHasBeenDisplayed == true)
            {
                isInteractable = false;
                return;
            }
        }
        
        base.Start();
    }

    public override void SetupInteractableInterface()
    {
        // base creates interfaceElement, which every following line uses.
        base.SetupInteractableInterface();

        // Send the text prompt a reference of the text
        interfaceElement.textWindow.revealText.SetupTextStrings(textStrings); 
        
        // Tapping the button opens the text window
        interfaceElement.button.buttonComponent.onClick.AddListener(() => {
            interfaceElement.SetWindowVisibility(true);
        });
        
        // Trigger the end-of-text events once the text prompt closes
        interfaceElement.textWindow.revealText.OnTextPromptClosed += () =>
        {
            eventsToTriggerWhenTextEnds.Invoke();
        };
        
        // Always record this sign to have been triggered, even when it doesn't display text directly
        eventsToTriggerWhenTextEnds.AddListener(RecordTextDisplayed);
    }
    
    /// <summary>
    /// Forwards the text after the specified seconds. Called through Unity Events.
    /// </summary>
    public void DisplayNextTextBlock(float timer)
    {
        // Waits timer seconds, then forwards once. Like any coroutine, it stops if this GameObject
        // is deactivated first.
        StartCoroutine(DoDisplayNextTextBlock(timer));
    }

    private IEnumerator DoDisplayNextTextBlock(float timer)
    {
        yield return new WaitForSeconds(timer);
        interfaceElement.textWindow.revealText.ForwardText();
    }

    /// <summary>
    /// Records through SaveDataManager that this interactable has triggered at least once
    /// </summary>
    private void RecordTextDisplayed()
    {
        SaveDataManager.Instance.AddValue($"SceneData_{gameObject.name} - text displayed", true);
    }

    /// <summary>
    /// Since we can't get Unity events to display a textPreview, this is used to automatically name elements of the
    /// textStrings list based on the inspector contents.
    /// </summary>
    private void OnValidate()
    {
        if (textStrings == null || textStrings.Count < 1)
        {
            return;
        }

        foreach (var textBlock in textStrings)
        {
            // This runs in the editor when inspector values change. It labels each list element
            // with its localization term.
            textBlock.name = textBlock.text.mTerm;
            textBlock.textPreview = textBlock.text.ToString();
        }
    }
}
