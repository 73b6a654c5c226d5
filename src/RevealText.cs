using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FMOD.Studio;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows a list of text blocks in one TextMeshPro component, revealing each one character at a time
/// with per-character delays and voice sounds. currentTextBlock is -1 before the first block is
/// shown and again after the window closes.
/// </summary>
public class RevealText : MonoBehaviour {
    [HideInInspector]
    public bool isRevealingText = false;
    [HideInInspector]
    public bool useTextAudio = true;
    [HideInInspector]
    public int currentTextBlock = -1;
    [SerializeField] public TextMeshProUGUI textComponent;
    [SerializeField] public Button fullscreenButton;
    [SerializeField, EventRef] public string regularTextAudio;
    [SerializeField, EventRef] public string periodTextAudio;
    [SerializeField, EventRef] public string commaTextAudio;
    [SerializeField] public ForceTextWindowCorner forceTextWindowCorner = ForceTextWindowCorner.DontForce;
    [HideInInspector]
    public List<TextPrompt.TextBlock> textStrings = new List<TextPrompt.TextBlock>();
    private EventInstance _regularTextAudioEvent;
    private EventInstance _periodTextAudioEvent;
    private EventInstance _commaTextAudioEvent;
    [HideInInspector]
    public InteractableInterfaceSystem.InteractableInterfaceElement interfaceElement;
    private EventInstance _sfxAudioEvent;

    private IEnumerator _toggleInteractCoroutine;

    public delegate void TextPromptClosedDelegate();

    public event TextPromptClosedDelegate OnTextPromptClosed;

    public enum ForceTextWindowCorner {
        DontForce,
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }

    /// <summary>
    /// The three voice instances are created on every enable, and only if useTextAudio is already
    /// true at that moment. Otherwise they stay unset.
    /// </summary>
    private void OnEnable() {
        if (!useTextAudio) return;
        _regularTextAudioEvent = RuntimeManager.CreateInstance(regularTextAudio);
        _periodTextAudioEvent = RuntimeManager.CreateInstance(periodTextAudio);
        _commaTextAudioEvent = RuntimeManager.CreateInstance(commaTextAudio);
    }
    
    public void SetupTextStrings(List<TextPrompt.TextBlock> textToDisplay) {
        textStrings = textToDisplay;
        // The next ForwardText increments this to 0, so the first call shows block 0.
        currentTextBlock = -1;
    }

    /// <summary>
    /// Reveals the next text block, and also handles the disappearance of the window when the last string has been
    /// revealed by the player. This function also handles whether to reveal all the text at once or whether to delay
    /// each revealed character.
    /// </summary>
    public void ForwardText() {
        ScrollVibration.Vibrate(ScrollVibration.HapticTypes.Selection);

        // During a reveal the index does not advance, and the same press completes the current
        // block further down. Events and sounds timed OnForwardText belong to the block being
        // left, so they fire before the index moves.
        if (!isRevealingText) {
            if (currentTextBlock > -1) {
                if (textStrings[currentTextBlock].executeEventsAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.OnForwardText)
                    textStrings[currentTextBlock].customEventsToExecute.Invoke();

                if (textStrings[currentTextBlock].executeSfxAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.OnForwardText)
                    PlaySFX(textStrings[currentTextBlock].audioEvent);
            }

            currentTextBlock++;
        }

        // Reaching Count means the player forwarded past the last block. The window closes, the
        // index returns to -1, and the method returns before textStrings is indexed out of range.
        if (currentTextBlock == textStrings.Count) {
            interfaceElement.SetWindowVisibility(false);
            currentTextBlock = -1;

            if (interfaceElement.interactable != null) {
                // Repeatable interactables are re-enabled after 0.5 s (see
                // ToggleCanInteractAfterTimer). Non-repeatable ones stay disabled.
                if (interfaceElement.canRepeatInteraction) {
                    if (_toggleInteractCoroutine != null) StopCoroutine(_toggleInteractCoroutine);
                    _toggleInteractCoroutine = ToggleCanInteractAfterTimer(0.5f);
                    StartCoroutine(_toggleInteractCoroutine);
                } else {
                    interfaceElement.interactable.ToggleCanInteract(false);
                }
            }
            OnTextPromptClosed?.Invoke();
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }
        else {
            // Keeps the fullscreen button selected so the next submit from a gamepad reaches it
            // and forwards the text.
            EventSystem.current.SetSelectedGameObject(fullscreenButton.gameObject);
        }

        TextPrompt.TextBlock stringToDisplay = textStrings[currentTextBlock];

        if (isRevealingText) {
            // Blocks marked PreventTapThrough ignore presses until the reveal finishes.
            if (textStrings[currentTextBlock].canTapThroughText == TextPrompt.TextBlock.CanTapThroughText.PreventTapThrough) return;
            // Stopping DoTextReveal early means it never reaches its end-of-block events.
            // RevealAllText fires them instead, so EndOfTextBlock events run once either way.
            StopAllCoroutines();
            isRevealingText = false;
            // RevealAllText does not set the text. It relies on DoTextReveal having already
            // assigned it, including any random alternative.
            RevealAllText(stringToDisplay);
        }
        else {
            StartCoroutine(DoTextReveal(stringToDisplay));
        }
    }

    /// <summary>
    /// A workaround for interactables remaining in the interacted state even after a repeat interaction.
    /// If we mark the interactable interacted = false too early, the window opening animation plays again.
    /// If we mark the interactable interacted = false too late, it will interpret a new interaction as a
    /// toggle off the text window and it will quickly in and out again.
    /// </summary>
    /// <param name="timer"></param>
    /// <returns></returns>
    private IEnumerator ToggleCanInteractAfterTimer(float timer) {
        yield return new WaitForSeconds(timer);
        interfaceElement.interactable.ToggleCanInteract(true);
    }

    private void RevealAllText(TextPrompt.TextBlock textBlock) {
        // 9999 acts as "no limit" and assumes no block exceeds that many characters.
        textComponent.maxVisibleCharacters = 9999;
        textComponent.ForceMeshUpdate();

        if (textBlock.executeEventsAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.EndOfTextBlock)
            textBlock.customEventsToExecute.Invoke();

        if (textBlock.executeSfxAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.EndOfTextBlock && textBlock.audioEvent != "")
            PlaySFX(textBlock.audioEvent);
    }

    /// <summary>
    /// Picks the string, prepares it, sets or appends it, then raises maxVisibleCharacters by one
    /// after each delay.
    /// </summary>
    private IEnumerator DoTextReveal(TextPrompt.TextBlock textBlock) {
        var stringToDisplay = textBlock.text;

        // Choose a random alternative string
        if (textBlock.alternativeTextStrings.Count > 0) {
            List<LocalizedString> alternatives = new List<LocalizedString>();
            alternatives.AddRange(textBlock.alternativeTextStrings);
            // The base text joins the pool, so with 2 alternatives each of the 3 strings has a 1/3
            // chance. The int Random.Range upper bound is exclusive.
            alternatives.Add(textBlock.text);
            int randomAlternativeIndex = UnityEngine.Random.Range(0, alternatives.Count);
            stringToDisplay = alternatives[randomAlternativeIndex];
        }
        string preparedText = PrepareText(stringToDisplay);
        isRevealingText = true;

        if (textBlock.executeEventsAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.StartOfTextBlock)
            textBlock.customEventsToExecute.Invoke();

        if (textBlock.executeSfxAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.StartOfTextBlock && textBlock.audioEvent != "")
            PlaySFX(textBlock.audioEvent);

        int visibleCount = 0;

        switch (textBlock.appendToPreviousBlock) {
            case TextPrompt.TextBlock.Append.NewTextBlock:
                textComponent.text = preparedText;
                break;
            case TextPrompt.TextBlock.Append.AppendToPreviousBlock:
                // When appending, the reveal starts at the previous parsed length, so earlier text
                // stays visible and only the new characters appear. Parsed text excludes rich-text
                // tags.
                visibleCount = textComponent.GetParsedText().Length;
                textComponent.text += "\n\r" + preparedText;
                break;
            case TextPrompt.TextBlock.Append.AppendToPreviousBlockAddNewLine:
                visibleCount = textComponent.GetParsedText().Length;
                textComponent.text += "\n\n\r" + preparedText;
                break;
        }
        // The mesh is rebuilt before GetParsedText is read, so the length reflects the new text.
        textComponent.ForceMeshUpdate();
        textComponent.maxVisibleCharacters = visibleCount;

        while (visibleCount < textComponent.GetParsedText().Length) {
            // The delay and sound come from the last shown character, so a full stop's pause falls
            // before the next letter. On the first step the clamp reads index 0.
            yield return new WaitForSeconds(SetWaitTimeForTextChar(textComponent.GetParsedText()[Mathf.Clamp(visibleCount - 1, 0, 9999)]));

            visibleCount++;
            textComponent.maxVisibleCharacters = visibleCount;
            textComponent.ForceMeshUpdate();
        }

        if (textBlock.executeEventsAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.EndOfTextBlock)
            textBlock.customEventsToExecute.Invoke(); 

        if (textBlock.executeSfxAt == TextPrompt.TextBlock.WhenToExecuteCustomEvents.EndOfTextBlock && textBlock.audioEvent != "")
            PlaySFX(textBlock.audioEvent);

        // Restores the unlimited count so the full text stays visible once the block has been
        // revealed.
        textComponent.maxVisibleCharacters = 9999;
        isRevealingText = false;

        yield return null;
    }

    /// <summary>
    /// The name tag is replaced before pronoun tags. The interactable's name and pronoun override
    /// the fallback values when an interactable is set.
    /// </summary>
    private string PrepareText(LocalizedString input) {
        var preparedString = (string) input;
        
        // Converts the current character placeholder to something readable
        preparedString = ReplaceCurrentCharacterTag(preparedString);
        
        var pronoun = interfaceElement.fallbackCharacterPronoun;
        if (interfaceElement.interactable != null) {
            pronoun = interfaceElement.interactable.currentCharacterPronoun;
        }

        preparedString = ReplaceGenderedText(preparedString, pronoun);
        
        return preparedString;
    }

    /// <summary>
    /// Replaces "{CURRENT_CHARACTER}" text at runtime with the character's name
    /// </summary>
    /// <param name="input">The string to iterate through</param>
    /// <returns></returns>
    private string ReplaceCurrentCharacterTag(string input) {
        LocalizedString currentCharacterName = interfaceElement.fallbackCharacterName;
        if (interfaceElement.interactable != null) {
            currentCharacterName = interfaceElement.interactable.currentCharacterName;
        }

        if (!string.IsNullOrEmpty(input)) {
            return input.Replace("{CURRENT_CHARACTER}", currentCharacterName);
        }

        return input;
    }

    /// <summary>
    /// Iterates through every gendered pronoun match in the input string, and replaces it with the correct pronoun. Neutral pronouns
    /// are assumed to be the this/that/these/those/they/them style which are separated with a forward slash, and a check should be made
    /// beforehand as to whether the text block can be gendered or not in order to do this efficiently: iterating through the input string
    /// unnecessarily may cause performance problems, especially on mobile devices.
    /// </summary>
    /// <param name="input">The string to iterate through</param>
    /// <param name="pronoun">The player pronoun to check against, e.g. `HeHim` for he/him, or she/her</param>
    /// <returns></returns>
    public static string ReplaceGenderedText(string input, PlayerTile.Pronoun pronoun) {
        // Tags look like [[neutral/she/he]]: index 0 is used for any other pronoun, 1 for SheHer,
        // 2 for HeHim. For example, "[[they/she/he]] left" with HeHim gives "he left". A tag
        // without exactly three parts is logged and keeps its raw inner text. Brackets are
        // stripped only when at least one tag matched.
        if (string.IsNullOrEmpty(input)) return input;
        
        var preparedString = input;
        
        // The lookarounds leave the brackets out of match.Value, and the lazy .*? keeps adjacent
        // tags apart. Matches are listed up front because preparedString is rebuilt inside the
        // loop.
        foreach (var match in Regex.Matches(preparedString, "(?<=\\[\\[).*?(?=\\]\\])").Cast<Match>().ToList()) {

            var splitString = match.Value.Split('/');

            if (splitString.Length == 3) {

                string genderString;

                switch (pronoun) {
                    case PlayerTile.Pronoun.SheHer:
                        genderString = splitString[1];
                        break;
                    case PlayerTile.Pronoun.HeHim:
                        genderString = splitString[2];
                        break;
                    default:
                        genderString = splitString[0];
                        break;
                }
            
                preparedString = preparedString.Replace(match.Value, genderString);
            }
            else {
                Debug.LogErrorFormat(
                    "Iterating through pronoun tags: there are missing pronouns in the tag '{0}'; this is not supported.",
                    match.Value);
            }

            preparedString = preparedString.Replace("[[", "");
            preparedString = preparedString.Replace("]]", "");
        }

        return preparedString;
    }

    /// <summary>
    /// Sets the time to wait after each character is revealed based on the type of punctuation.
    /// </summary>
    /// <param name="c">The current character to consider</param>
    /// <returns></returns>
    private float SetWaitTimeForTextChar(char c) {
        // Delays are in seconds: letters 0.032, spaces 0.064 (2x), commas and semicolons 0.128
        // (4x), full stops 0.256 (8x). Spaces are the only characters that play no sound.
        float waitTime = 0.032f;

        switch (c) {
            case '.':
                waitTime = 0.256f;
                PlayTextAudio(_periodTextAudioEvent);
                break;
            case ' ':
                waitTime = 0.064f;
                break;
            case ',':
                PlayTextAudio(_commaTextAudioEvent);
                waitTime = 0.128f;
                break;
            case ';':
                PlayTextAudio(_commaTextAudioEvent);
                waitTime = 0.128f;
                break;
            default:
                PlayTextAudio(_regularTextAudioEvent);
                break;
        }

        return waitTime;
    }

    /// <summary>
    /// Plays the specified audio event and resets it's timeline position if it has already played.
    /// </summary>
    /// <param name="audioEvent"></param>
    static void PlayTextAudio(EventInstance audioEvent) {
        // A playing instance is rewound to timeline position 0 rather than started again. A
        // stopped one is started.
        audioEvent.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE playbackState);

        if (playbackState == PLAYBACK_STATE.PLAYING) audioEvent.setTimelinePosition(0);
        else audioEvent.start();
    }
    
    /// <summary>
    /// Plays at the interactable's tile position when there is one, preferring thisTile over
    /// immovableTile. Otherwise it plays as a non-positional one-shot.
    /// </summary>
    private void PlaySFX(string textBlockAudioEvent) {
        Vector3? pos = null;
        
        if (interfaceElement.interactable != null) {
            if (interfaceElement.interactable.thisTile != null) {
                pos = interfaceElement.interactable.thisTile.transform.position;
            } else if (interfaceElement.interactable.immovableTile != null) {
                pos = interfaceElement.interactable.immovableTile.transform.position;
            }
        }

        if (pos == null) {
            RuntimeManager.PlayOneShot(textBlockAudioEvent);
        } else {
            RuntimeManager.PlayOneShot(textBlockAudioEvent, pos.Value);
        }
    }

}
