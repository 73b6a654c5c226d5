/*
 * Runs a panel that asks the player to type a value, fills its labels from localized strings with
 * [[a/b/c]] pronoun tags resolved, and slides the panel above the touch-screen keyboard while the
 * field is edited. OnValidatePlayerInputButton, also invoked from the field's submit key, checks
 * the text against excluded values and opens a modal. For excluded input the modal can only be
 * closed. For other input its confirm writes the text through the RecordDataValue on the same
 * GameObject, fades the panel out and advances the dialogue captured by
 * RetrieveRevealTextComponent. Every fade and slide is a coroutine timed by fadeTime.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class RecordPlayerData : MonoBehaviour {

    /// <summary>
    /// Duration of every fade and slide and the delay before validating a submit; at 0 the fade
    /// loops are skipped and the end state is set at once.
    /// </summary>
    [Range(0,1)] public float fadeTime = 0.125f;
    public TMP_InputField inputField;
    public TMP_Text inputFieldPlaceholder;
    public TMP_Text requestedDataDescription;
    public Button submitButton;
    /// <summary>
    /// Shifted up while the touch-screen keyboard is shown and back to zero when editing ends.
    /// </summary>
    public RectTransform uiBogey;
    public CanvasGroup uiCanvasGroup;

    [Header("Predefined values & values to exclude")] 
    public bool showRandomButton = true;
    [Space]
    public Button activateUiButton;
    [Header("Modal validate input dialogue")]
    public CanvasGroup modalDialogueWindow;
    public TMP_Text modalDialogueText;
    public Button modalConfirmButton;
    public Button modalCancelButton;
    public Button randomButton;
    [Header("Localized strings for main UI")]
    public LocalizedString requestedDataDescriptionText;
    public LocalizedString inputFieldPlaceholderText;
    [Header("Localized strings for modal messages")]
    public LocalizedString validateChoice;
    [Header("Localized strings for modal messages")]
    public LocalizedString choiceNotAllowed;

    private RevealText _revealText; // used to forward dialog, once thus interaction has been completed

    private void Start() {
        // The activation button stays hidden until ActivateUI is called.
        activateUiButton.gameObject.SetActive(false);
        UpdateDisplayedTextStrings();
        
        inputField.onSelect.AddListener(delegate
        {
            StartCoroutine(nameof(ShowTouchScreenKeyboard));
        });
        
        inputField.onDeselect.AddListener(delegate
        {
            StartCoroutine(nameof(HideTouchScreenKeyboard));
        });
        
        inputField.onSubmit.AddListener(delegate
        {
            // Clearing the selection deselects the field, which starts the keyboard hide;
            // validation is delayed by fadeTime, the length of that slide.
            EventSystem.current.SetSelectedGameObject(null);
            // The button is interactable only when Update found non-blank text, so blank input
            // never reaches validation.
            if ( submitButton.IsInteractable() ) {
                Invoke(nameof(OnValidatePlayerInputButton), fadeTime);
            }
        });

        inputField.onEndEdit.AddListener(delegate
        {
            StartCoroutine(nameof(HideTouchScreenKeyboard));
        });
    }

    private void UpdateDisplayedTextStrings() {
        string placeholderString = inputFieldPlaceholderText.ToString();
        placeholderString = ReplaceGenderedText(placeholderString);
        inputFieldPlaceholder.text = placeholderString;

        string descriptionString = requestedDataDescriptionText.ToString();
        descriptionString = ReplaceGenderedText(descriptionString);
        requestedDataDescription.text = descriptionString;
    }

    private void OnDisable() {
        // Disabling stops fades and slides mid-way, leaving alpha and position wherever they had
        // reached.
        StopAllCoroutines();
    }

    /// <summary>
    /// Some text fields may contain gendered strings. We need to replace them based on chosen pronouns
    /// </summary>
    private static string ReplaceGenderedText(string input) {
        var ret = input;
        // The lookarounds capture only the text between [[ and ]], lazily, so "[[a/b/c]] and
        // [[d/e/f]]" yields "a/b/c" and "d/e/f"; matches come from the input before any
        // replacement.
        var matches = Regex.Matches(ret, @"(?<=\[\[).*?(?=\]\])").Cast<Match>().ToList();
        foreach ( var match in matches ) {
            var pronouns = match.Value.Split('/');
            // Slot 0 serves any pronoun other than she/her and he/him. Example with she/her:
            // "[[they/she/he]] left" becomes "[[she]] left", then bracket removal gives "she
            // left".
            if ( pronouns.Length == 3 ) {
                string replacement;
                switch ( SaveDataManager.Instance.RetrievePlayerDefinedPronouns() ) {
                    case PlayerTile.Pronoun.SheHer:
                        replacement = pronouns[1];
                        break;
                    case PlayerTile.Pronoun.HeHim:
                        replacement = pronouns[2];
                        break;
                    default:
                        replacement = pronouns[0];
                        break;
                }
                // Replace changes every occurrence of the tag text, so identical repeated tags are
                // all handled by the first match.
                ret = ret.Replace(match.Value, replacement);
            } else {
                Debug.LogErrorFormat("Iterating through pronoun tags: there are missing pronouns in the tag '{0}'; this is not supported.", match.Value);
            }
            // Brackets are stripped on each pass, including after a malformed tag, whose text then
            // stays without brackets, such as "a/b".
            ret = ret.Replace("[[", "");
            ret = ret.Replace("]]", "");
        }
        return ret;
    }

    /// <summary>
    /// This UI is set up to be activated from a button
    /// on another part of the screen, 
    /// </summary>
    public void ActivateUI() {
        activateUiButton.gameObject.SetActive(true);
    }

    public void ShowHideRecordPlayerDataUI(bool showUI)
    {
        StartCoroutine(ShowHideUI(showUI));
    }
    
    private IEnumerator ShowHideUI(bool showUI) 
    {
        float time = 0f;
        while ( time < fadeTime ) {
            time += Time.deltaTime;
            uiCanvasGroup.alpha = Mathf.Lerp(showUI ? 0 : 1, showUI ? 1 : 0, time / fadeTime);
            yield return new WaitForEndOfFrame();
        }
        uiCanvasGroup.alpha = showUI ? 1 : 0;
        // Interaction switches only after the fade, so a panel fading in can't be clicked until
        // fully visible, and one fading out stays clickable until the fade ends.
        uiCanvasGroup.interactable = uiCanvasGroup.blocksRaycasts = showUI;
        yield return null;
    }

    /// <summary>
    /// Move UI up by 40% of the keyboard's reported height
    /// </summary>
    private IEnumerator ShowTouchScreenKeyboard() {
        if ( !TouchScreenKeyboard.isSupported ) {
            yield return null;
        } else { // else move up the window by areaheight * 0.4
            yield return new WaitForSeconds(fadeTime); // wait a split second for the teleprompter text box to loose selection, else the area calculation would be off
            // Polls each frame until the keyboard reports a height.
            while ( TouchScreenKeyboard.area.height < 1f ) {
                yield return new WaitForEndOfFrame();
            }
            
            float t = 0f;
            while ( t < fadeTime ) {
                t += Time.deltaTime;

                var a = Vector2.zero;
                // The target is recomputed each frame from the current keyboard height; for a
                // height of 800 the panel ends 320 units up.
                var b = Vector2.up * (TouchScreenKeyboard.area.height * 0.4f);
                
                uiBogey.anchoredPosition = Vector2.Lerp(a, b, t / fadeTime);

                yield return new WaitForEndOfFrame();
            }

            uiBogey.anchoredPosition = Vector2.up * (TouchScreenKeyboard.area.height * 0.4f);
        }
    }

    private IEnumerator HideTouchScreenKeyboard() {
        // Refreshing labels here makes a pronoun chosen while the panel was open show once editing
        // ends.
        UpdateDisplayedTextStrings();

        float t = 0f;
        while ( t < fadeTime ) {
            t += Time.deltaTime;

            // Starts from 40% of the keyboard's current height, the offset the show slide ends at,
            // and slides back to zero.
            var a = Vector2.up * (TouchScreenKeyboard.area.height * 0.4f);
            var b = Vector2.zero;
            
            uiBogey.anchoredPosition = Vector2.Lerp(a, b, t / fadeTime);

            yield return new WaitForEndOfFrame();
        }

        uiBogey.anchoredPosition = Vector2.zero;
        yield return null;
    }

    private void Update() {
        // Checked every frame so the submit button follows the field's text; whitespace-only text
        // counts as blank.
        submitButton.interactable = !string.IsNullOrWhiteSpace(inputField.text);
    }

    public System.Collections.Generic.List<I2.Loc.LocalizedString> predefinedValues = new System.Collections.Generic.List<LocalizedString>();
    /// <summary>
    /// Input equal to the translated text of any entry is refused in OnValidatePlayerInputButton.
    /// </summary>
    public System.Collections.Generic.List<I2.Loc.LocalizedString> excludedValues = new System.Collections.Generic.List<LocalizedString>();

    /// <summary>
    /// Starts at -1 so the first press picks entry 0.
    /// </summary>
    private int _predefinedValueIdx = -1;
    
    public void OnRandomNameButton() {
        // Steps through the list in order and wraps: with three values, presses give 0, 1, 2, 0.
        _predefinedValueIdx = (int)Mathf.Repeat(_predefinedValueIdx + 1, predefinedValues.Count);
        inputField.text = ( predefinedValues[_predefinedValueIdx]);
    }

    public void OnGenderDropdownChange( int newValue ) {
        var saveDataMgr = SaveDataManager.Instance;
        // Indices outside 0 to 2 leave the stored value unchanged; the write is not additive.
        switch ( newValue ) {
            case 0: // unselected
                saveDataMgr.AddValue( "PLAYER_PRONOUN", 0, false ); // 0 is equal to undefined
                break;
            case 1: // she/her
                saveDataMgr.AddValue( "PLAYER_PRONOUN", 1, false ); // 1 is equal to she/her
                break;
            case 2: // he/him
                saveDataMgr.AddValue( "PLAYER_PRONOUN", 2, false ); // 2 is equal to he/him
                break;
        }
    }

    public void OnValidatePlayerInputButton() {
        bool completeInteraction = true; // whether or not to complete the interaction, (only used to warn on excluded values);
        var userInput = inputField.text;
        
        // Each localized entry becomes its translated text for the current language before
        // comparison.
        string[] excludedValueArray = new string[excludedValues.Count];
        for (int i = 0; i < excludedValues.Count; i++) {
            excludedValueArray[i] = excludedValues[i];
        }

        string mainString = validateChoice;
        // The comparison is exact and case-sensitive, so "bob" passes when "Bob" is excluded.
        if ( excludedValueArray.Contains(userInput) ) {
            mainString = choiceNotAllowed;
            completeInteraction = false;
        }

        // Example: input "Sam" in a message "Keep {USER_VALUE}?" gives "Keep Sam?"; the refusal
        // message takes the same placeholder.
        mainString = mainString.Replace("{USER_VALUE}", userInput);
        modalDialogueText.text = mainString;

        if ( completeInteraction ) {
            StartCoroutine(ShowModalDialogue(fadeTime));
        } else {
            // Refused input hides the cancel button and makes confirm only close the modal.
            StartCoroutine(ShowModalDialogue(fadeTime, false, false));
        }
    }

    public void CloseModalWindow() {
        StartCoroutine(HideModalDialogue(fadeTime));
    }

    public void RetrieveRevealTextComponent( Interactable source ) {
        // Must be called before the modal is confirmed for CompleteInteraction to advance the
        // dialogue; otherwise the reference stays null and nothing is forwarded.
        _revealText = source.interfaceElement.textWindow.revealText;
    }

    private IEnumerator ShowModalDialogue( float duration = 0.125f, bool showCancelBtn = true, bool canCompleteInteraction = true ) {
        // Listeners added from code are cleared first so repeated validations don't stack confirm
        // handlers.
        modalConfirmButton.onClick.RemoveAllListeners();
        if ( canCompleteInteraction ) {
            modalConfirmButton.onClick.AddListener(delegate
            {
                StartCoroutine(CompleteInteraction());
            });
        } else {
            modalConfirmButton.onClick.AddListener(CloseModalWindow);
        }

        modalCancelButton.gameObject.SetActive(showCancelBtn);
        
        float time = 0f;
        while (time < duration) {
            time += Time.deltaTime;

            modalDialogueWindow.alpha = Mathf.Lerp(0, 1, time / duration);

            yield return null;
        }

        modalDialogueWindow.alpha = 1;
        modalDialogueWindow.interactable = true;
        modalDialogueWindow.blocksRaycasts = true;
        // Selecting the confirm button lets a keyboard or gamepad submit act on it directly.
        EventSystem.current.SetSelectedGameObject(modalConfirmButton.gameObject);
    }

    private IEnumerator HideModalDialogue( float duration = 0.125f ) {
        float time = 0f;
        while (time < duration) {
            time += Time.deltaTime;

            modalDialogueWindow.alpha = Mathf.Lerp(1, 0, time / duration);

            yield return null;
        }

        modalDialogueWindow.alpha = 0;
        modalDialogueWindow.interactable = false;
        modalDialogueWindow.blocksRaycasts = false;
    }

    private IEnumerator CompleteInteraction() {
        // Needs a RecordDataValue on the same GameObject; the string overload writes with additive
        // off.
        GetComponent<RecordDataValue>().AddValueToBlackboard(inputField.text);

        float time = 0f;
        while ( time < fadeTime ) {
            time += Time.deltaTime;
            uiCanvasGroup.alpha = Mathf.Lerp(1, 0, time / fadeTime);
            yield return new WaitForEndOfFrame();
        }
            
        uiCanvasGroup.alpha = 0;
        uiCanvasGroup.interactable = uiCanvasGroup.blocksRaycasts = false;

        // forward text
        if ( _revealText != null ) _revealText.ForwardText();
    }
}
