/*
 * Lays UI input fields and dropdowns over gaps in a TextMeshPro paragraph so the player completes
 * a fill-in-the-blank sentence. ParseTextTags rebuilds the text from the stored original each
 * time. It turns input placeholders into spaces sized to each field, resolves [[they/she/he]]
 * pronoun tags and inserts the name and nickname, then moves every field onto its linked gap in
 * the laid-out text. The change handlers update state and re-run that parse, which also validates
 * the fields, showing or hiding the error message and enabling the continue button. Continue
 * writes the answers to SaveDataManager and loads the next level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using PlayerInput = UnityEngine.InputSystem.PlayerInput;

public class ClozeTest : MonoBehaviour
{
    public PlayerInput playerInput;
    
    [Space]
    public TMP_Text textComponent;
    public TMP_InputField nameInput;
    public TMP_InputField nicknameInput;
    public TMP_InputField mealInput;
    public TMP_InputField drinkInput;
    public TMP_Dropdown seasonInput;
    public TMP_Dropdown pronounInput;

    [Space]
    [EventRef] 
    public string enterTextInputModeSfx;
    [EventRef]
    public string exitTextInputModeSfx;

    [Space]
    public CanvasGroup nameNotAllowedMessageCanvas;

    [Space]
    public Button continueButton;

    [Space]
    public List<LocalizedString> defaultNames;
    public List<LocalizedString> defaultNicknames;
    public List<LocalizedString> defaultMeals;
    public List<LocalizedString> defaultDrinks;

    [Space]
    public List<LocalizedString> namesWeCantUse;
    [EventRef]
    public string enteredUnusableNameSfx;
    [EventRef] 
    public string correctedUnusableNameSfx;
    
    public TMP_Text cantUseCertainNamesTextComponent;
    public Localize cantUseCertainNamesLocalizeComponent;

    [Space]
    public LoadNextLevel loadNextLevelComponent;
    
    [EventRef]
    public string readyToContinueSfx;

    private TouchScreenKeyboard _touchScreenKeyboard;
    private RectTransform _nameInputRectTransform;
    private RectTransform _nicknameInputRectTransform;
    private RectTransform _mealInputRectTransform;
    private RectTransform _drinkInputRectTransform;
    private RectTransform _seasonInputRectTransform;
    private RectTransform _pronounInputRectTransform;

    [Range(-150, 150)]
    public float verticalOffset;
    [Range(0, 50)]
    public float horizontalPadding;
    
    [Space]
    [Header("Season change elements")]
    public Animator seasonAnimator;
    public ColorPaletteScriptableObject springPalette;
    public ColorPaletteScriptableObject summerPalette;
    public ColorPaletteScriptableObject autumnPalette;
    public ColorPaletteScriptableObject winterPalette;

    /// <summary>
    /// Unparsed text with every placeholder still in it; each parse starts from this copy because
    /// textComponent.text is overwritten with the result.
    /// </summary>
    private string _originalText;
    private string _originalCantUseNameText;
    private PlayerTile.Pronoun _selectedPronoun;
    private static readonly int Season = Animator.StringToHash("Season");
    /// <summary>
    /// Prefill indices start at -1 so the first press gives Mathf.Repeat(0, count) = 0; with three
    /// defaults the sequence is 0, 1, 2, then Repeat(3, 3) = 0 again.
    /// </summary>
    private int _defaultNameIdx = -1;
    private int _defaultNicknameIdx = -1;
    private int _defaultMealIdx = -1;
    private int _defaultDrinkIdx = -1;
    private string _playerName = EmptyString;
    private string _playerNickname = EmptyString;

    /// <summary>
    /// Shown in the sentence in place of a blank or whitespace-only name or nickname.
    /// </summary>
    private const string EmptyString = "____________";
    
    private void Start()
    {
        // Both originals must be captured before any parse or error update replaces the component
        // text.
        _originalText = textComponent.text;
        _originalCantUseNameText = cantUseCertainNamesTextComponent.text;
        
        _nameInputRectTransform = nameInput.GetComponent<RectTransform>();
        _nicknameInputRectTransform = nicknameInput.GetComponent<RectTransform>();
        _mealInputRectTransform = mealInput.GetComponent<RectTransform>();
        _drinkInputRectTransform = drinkInput.GetComponent<RectTransform>();
        _seasonInputRectTransform = seasonInput.GetComponent<RectTransform>();
        _pronounInputRectTransform = pronounInput.GetComponent<RectTransform>();
        
        // Submitting a field enters its edit mode; the submitted string itself is ignored.
        nameInput.onSubmit.AddListener((_) => OnSubmitInputField(nameInput));
        nicknameInput.onSubmit.AddListener((_) => OnSubmitInputField(nicknameInput));
        mealInput.onSubmit.AddListener((_) => OnSubmitInputField(mealInput));
        drinkInput.onSubmit.AddListener((_) => OnSubmitInputField(drinkInput));

        // The first layout pass runs 0.125 seconds after Start rather than inside it;
        // ParseTextTags reads field widths and text geometry.
        Invoke(nameof(ParseTextTags), 0.125f);
    }

    private bool AreAllFieldsFilled()
    {
        // Whitespace-only text counts as unfilled.
        bool allFilled = 
            !string.IsNullOrWhiteSpace(nameInput.text) &&
            !string.IsNullOrWhiteSpace(nicknameInput.text) &&
            !string.IsNullOrWhiteSpace(drinkInput.text) &&
            !string.IsNullOrWhiteSpace(mealInput.text);
        
        // check if the user has inputted any names we don't want to use
        string invalidNameString = "";
        
        // Localized again on every call, so the comparison uses the current language.
        List<string> localizedNamesWeCantUse = namesWeCantUse.Select(localizedWord => localizedWord.ToString()).ToList();

        foreach (var localizedString in localizedNamesWeCantUse)
        {
            // Only an exact, case-sensitive match of a field's whole text counts; each banned
            // entry is listed at most once, however many fields it matches.
            if (
                localizedString == nameInput.text ||
                localizedString == nicknameInput.text ||
                localizedString == drinkInput.text ||
                localizedString == mealInput.text
            )
            {
                // append onto the error message
                if (invalidNameString == "")
                {
                    invalidNameString += localizedString;
                }
                else
                {
                    invalidNameString += $", {localizedString}";
                }
            }
        }
        // A name equal to the nickname is also rejected, and appears twice in the message if it is
        // banned too. When both fields are empty, an empty string is appended, so with no other
        // match no error is raised.
        if (nameInput.text == nicknameInput.text)
        {
            string name = nameInput.text;
            if (invalidNameString == "")
            {
                invalidNameString += name;
            }
            else
            {
                invalidNameString += $", {name}";
            }
        }

        bool nameErrorFound = invalidNameString != "";
        if (nameErrorFound)
        {
            // update the user with an error message
            UpdateCantUseNamesText(invalidNameString);
            // The fade and its sound start only when the shown state crosses over, not on every
            // re-parse, also when the last fade is still running.
            if (!_namesWeCantUseMessageShown)
            {
                _namesWeCantUseMessageShown = true;
                if (_showHideNamesWeCantUseMessageCoroutine != null)
                {
                    StopCoroutine(_showHideNamesWeCantUseMessageCoroutine);
                }
                
                _showHideNamesWeCantUseMessageCoroutine =
                    ShowHideCanvasGroup(nameNotAllowedMessageCanvas, true, 0.25f);
                StartCoroutine(_showHideNamesWeCantUseMessageCoroutine);
                
                RuntimeManager.PlayOneShot(enteredUnusableNameSfx);
            }
        }
        else if (_namesWeCantUseMessageShown)
        {
            _namesWeCantUseMessageShown = false;
            if (_showHideNamesWeCantUseMessageCoroutine != null)
            {
                StopCoroutine(_showHideNamesWeCantUseMessageCoroutine);
            }
            
            _showHideNamesWeCantUseMessageCoroutine =
                ShowHideCanvasGroup(nameNotAllowedMessageCanvas, false, 0.25f);
            StartCoroutine(_showHideNamesWeCantUseMessageCoroutine);

            RuntimeManager.PlayOneShot(correctedUnusableNameSfx);
        }

        return !nameErrorFound && allFilled;
    }

    private void UpdateCantUseNamesText(string invalidString)
    {
        // Replaces in the stored original, so repeated updates never stack old names into the
        // message.
        string newText = _originalCantUseNameText.Replace("@@INVALID_PLAYER_INPUT@@", $"<b>{invalidString}</b>");
        cantUseCertainNamesTextComponent.text = newText;
    }

    private IEnumerator _showHideNamesWeCantUseMessageCoroutine;
    private bool _namesWeCantUseMessageShown;
    /// <summary>
    /// Fades linearly from 0 to 1 (or 1 to 0) regardless of the current alpha: with fadeTime 0.25,
    /// at time 0.1 alpha is 0.4 when showing and 0.6 when hiding. After the loop the end state is
    /// forced, together with interactable and blocksRaycasts.
    /// </summary>
    private static IEnumerator ShowHideCanvasGroup(CanvasGroup canvasGroup, bool doShow, float fadeTime)
    {
        float time = 0;
        while (time <= fadeTime)
        {
            float achieved = time / fadeTime;
            canvasGroup.alpha = doShow ? achieved : 1f - achieved;
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if (doShow)
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
        else
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        
        yield return null;
    }

    /// <summary>
    /// Enters edit mode for a field. The local functions below capture this inputField, and the
    /// deselect handler removes the same LeaveEditMode delegates added here, since a delegate from
    /// a local function in one call compares equal to one made from it again within that call.
    /// </summary>
    private void OnSubmitInputField(TMP_InputField inputField)
    {
        RuntimeManager.PlayOneShot(enterTextInputModeSfx);
        
        inputField.ActivateInputField();
        // Puts the caret after the existing text without selecting it.
        inputField.MoveTextEnd(false);
        
        inputField.onTouchScreenKeyboardStatusChanged.AddListener(OverrideKeyboardCloseAction);

        playerInput.uiInputModule.submit.action.performed += LeaveEditMode;
        playerInput.uiInputModule.cancel.action.performed += LeaveEditMode;
        inputField.onDeselect.AddListener(WaitAFrameBeforeReenablingInputField);
                
        ParseTextTags();
        return;
        // Stops typing but keeps the field selected, so UI navigation focus stays on it while it
        // is non-interactable.
        void LeaveEditMode(InputAction.CallbackContext context)
        {
            RuntimeManager.PlayOneShot(exitTextInputModeSfx);
            inputField.DeactivateInputField();
            inputField.interactable = false;
            inputField.Select();
        }

        // Only a keyboard closed with Done leaves edit mode; other statuses are ignored.
        void OverrideKeyboardCloseAction(TouchScreenKeyboard.Status status)
        {
            if (status != TouchScreenKeyboard.Status.Done) return;
            
            inputField.DeactivateInputField();
            inputField.interactable = false;
            inputField.Select();
        }

        // Runs when focus leaves the field: it stops listening to submit and cancel and makes the
        // field interactable again at the end of the frame.
        void WaitAFrameBeforeReenablingInputField(string _)
        {
            playerInput.uiInputModule.submit.action.performed -= LeaveEditMode;
            playerInput.uiInputModule.cancel.action.performed -= LeaveEditMode;
            StartCoroutine(SetInputFieldInteractableState(inputField, true));
        }
    }

    public void DebugMessage(string message)
    {
        Debug.Log(message);
    }

    /// <summary>
    /// The one-frame wait keeps the field from becoming interactable again within the same frame it
    /// was left.
    /// </summary>
    private static IEnumerator SetInputFieldInteractableState(TMP_InputField inputField, bool interactable)
    {
        yield return new WaitForEndOfFrame();
        inputField.interactable = interactable;
    }

    /// <summary>
    /// Each field gap becomes a space as wide as the field plus padding: a 120-wide field with
    /// padding 10 gives &lt;space=130&gt;.
    /// </summary>
    private void ParseTextTags()
    {
        // apply input tags
        string parsedText = _originalText
            .Replace("@@INPUT_NAME@@",  $"<space={_nameInputRectTransform.rect.width + horizontalPadding}>")
            .Replace("@@INPUT_NICKNAME@@", $"<space={_nicknameInputRectTransform.rect.width + horizontalPadding}>")
            .Replace("@@INPUT_SEASON@@", $"<space={_seasonInputRectTransform.rect.width + horizontalPadding}>")
            .Replace("@@INPUT_PRONOUN@@", $"<space={_pronounInputRectTransform.rect.width + horizontalPadding}>")
            .Replace("@@INPUT_MEAL@@", $"<space={_mealInputRectTransform.rect.width + horizontalPadding}>")
            .Replace("@@INPUT_DRINK@@", $"<space={_drinkInputRectTransform.rect.width + horizontalPadding}>");
        
        // apply gender pronoun tags
        parsedText = ReplaceGenderedText(parsedText);
        
        // apply nickname
        parsedText = parsedText.Replace("@@PLAYER_NAME@@", _playerName);
        // Names are inserted after pronoun tags are resolved, so brackets or slashes typed into a
        // name are never read as pronoun tags.
        parsedText = parsedText.Replace("@@PLAYER_NICKNAME@@", _playerNickname);

        textComponent.text = parsedText;
        
        // get correct text positions
        textComponent.ForceMeshUpdate();

        // ForceMeshUpdate above makes textInfo match the new text within this frame. Each field is
        // placed at the midpoint of the top-left and bottom-left corners of its link's first
        // character, which is the left edge at mid-height.
        for (int i = 0; i < textComponent.textInfo.linkCount; i++)
        {
            TMP_LinkInfo linkInfo = textComponent.textInfo.linkInfo[i];
            Vector3 first = textComponent.textInfo.characterInfo[linkInfo.linkTextfirstCharacterIndex].topLeft;
            Vector2 position = Vector2.Lerp(textComponent.textInfo.characterInfo[linkInfo.linkTextfirstCharacterIndex].bottomLeft, first, 0.5f);
            // Link IDs that name no field are ignored.
            switch (linkInfo.GetLinkID())
            {
                case "nameInput":
                    SetRectPosition(_nameInputRectTransform, position);
                    break;
                case "nicknameInput":
                    SetRectPosition(_nicknameInputRectTransform, position);
                    break;
                case "seasonInput":
                    SetRectPosition(_seasonInputRectTransform, position);
                    break;
                case "pronounInput":
                    SetRectPosition(_pronounInputRectTransform, position);
                    break;
                case "mealInput":
                    SetRectPosition(_mealInputRectTransform, position);
                    break;
                case "drinkInput":
                    SetRectPosition(_drinkInputRectTransform, position);
                    break;
            }
        }
        
        // Validation runs on every parse, so the ready sound plays on each parse while all fields
        // are valid, not only when they first become valid.
        bool allFilled = AreAllFieldsFilled();
        if (allFilled) RuntimeManager.PlayOneShot(readyToContinueSfx);
        continueButton.interactable = allFilled;
        
        Canvas.ForceUpdateCanvases();
    }

    private void SetRectPosition(RectTransform rectToSet, Vector2 position)
    {
        // Shifts by half of (-(width + padding), first line height + verticalOffset): width 120,
        // padding 10, line height 40 and offset 0 move the field by (-65, 20). Every field uses
        // the first line's height.
        position += new Vector2(-rectToSet.rect.width - horizontalPadding, textComponent.textInfo.lineInfo[0].lineHeight + verticalOffset) / 2;
        rectToSet.anchoredPosition = position;
    }
    
    private string ReplaceGenderedText(string input)
    {
        string replaced = input;
        // The regex takes the text between [[ and ]] lazily, without the brackets. Matches are
        // collected before any replacing, and if none are found the loop never runs, so unmatched
        // brackets stay in the text.
        foreach (var match in Regex.Matches(replaced, @"(?<=\[\[).*?(?=\]\])").Cast<Match>().ToList())
        {
            string[] parsed = match.Value.Split('/');
            // A tag needs exactly three parts in they/she/he order: with SheHer, [[they/she/he]]
            // becomes she. The replacement hits every occurrence of the tag text in the string.
            if (parsed.Length == 3)
            {
                string genderedReplacement = _selectedPronoun switch
                {
                    PlayerTile.Pronoun.TheyThem => parsed[0],
                    PlayerTile.Pronoun.SheHer => parsed[1],
                    PlayerTile.Pronoun.HeHim => parsed[2],
                    _ => parsed[0]
                };
                replaced = replaced.Replace(match.Value, genderedReplacement);
            }
            else
            {
                Debug.LogErrorFormat("Iterating through pronoun tags: there are missing pronouns in the tag '{0}'; this is not supported.", match.Value);
            }
            // All brackets are stripped on the first pass, including those of a tag with the wrong
            // part count, whose inner text then stays as it is.
            replaced = replaced.Replace("[[", "");
            replaced = replaced.Replace("]]", "");
        }
        return replaced;
    }

    /// <summary>
    /// Fills a field only if it is empty or still holds one of its defaults, so text the player
    /// typed is kept and repeated presses cycle through the defaults. Whitespace-only text counts
    /// as typed here.
    /// </summary>
    public void OnPrefillData()
    {
        bool changedInput = false;
        
        if (defaultNames.Any(localizedString => localizedString.ToString() == nameInput.text) || 
            string.IsNullOrEmpty(nameInput.text))
        {
            _defaultNameIdx = (int)Mathf.Repeat(_defaultNameIdx + 1, defaultNames.Count);
            string name = defaultNames[_defaultNameIdx].ToString();
            // Name and nickname are also stored because they are inserted into the sentence; drink
            // and meal are only held in their fields.
            nameInput.text = _playerName = name;
            changedInput = true;
        }
        
        if (defaultNicknames.Any(localizedString => localizedString.ToString() == nicknameInput.text) || 
            string.IsNullOrEmpty(nicknameInput.text))
        {
            _defaultNicknameIdx = (int)Mathf.Repeat(_defaultNicknameIdx + 1, defaultNicknames.Count);
            string nickname = defaultNicknames[_defaultNicknameIdx].ToString();
            nicknameInput.text = _playerNickname = nickname;
            changedInput = true;
        }
        
        if (defaultDrinks.Any(localizedString => localizedString.ToString() == drinkInput.text) || 
            string.IsNullOrEmpty(drinkInput.text))
        {
            _defaultDrinkIdx = (int)Mathf.Repeat(_defaultDrinkIdx + 1, defaultDrinks.Count);
            string drink = defaultDrinks[_defaultDrinkIdx].ToString();
            drinkInput.text = drink;
            changedInput = true;
        }
        
        if (defaultMeals.Any(localizedString => localizedString.ToString() == mealInput.text) || 
            string.IsNullOrEmpty(mealInput.text))
        {
            _defaultMealIdx = (int)Mathf.Repeat(_defaultMealIdx + 1, defaultMeals.Count);
            string meal = defaultMeals[_defaultMealIdx].ToString();
            mealInput.text = meal;
            changedInput = true;
        }
        
        if (changedInput) ParseTextTags();
    }

    /// <summary>
    /// Dropdown indices 0 to 2 map to pronouns; any other index keeps the current choice.
    /// </summary>
    public void OnChangePronouns(int input)
    {
        _selectedPronoun = input switch
        {
            0 => PlayerTile.Pronoun.TheyThem,
            1 => PlayerTile.Pronoun.SheHer, 
            2 => PlayerTile.Pronoun.HeHim,
            _ => _selectedPronoun
        };
        ParseTextTags();
    }

    public void OnChangeSeason(int input)
    {
        seasonAnimator.SetInteger(Season, input);
        // Indices outside 0 to 3 reapply the palette already in use.
        ColorPaletteScriptableObject palette = input switch
        {
            0 => springPalette,
            1 => summerPalette,
            2 => autumnPalette,
            3 => winterPalette,
            _ => PostProcessing.Instance.colorPalette
        };
        PostProcessing.Instance.SetColorPalette(palette);
        ParseTextTags();
    }

    public void OnChangeNickname(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) input = EmptyString;
        _playerNickname = input;
        ParseTextTags();
    }

    public void OnChangeName(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) input = EmptyString;
        _playerName = input;
        ParseTextTags();
    }
    
    /// <summary>
    /// Drink and meal are not inserted into the text; the parse only refreshes layout and
    /// validation.
    /// </summary>
    public void OnChangeDrink(string input)
    {
        if (string.IsNullOrEmpty(input)) input = EmptyString;
        ParseTextTags();
    }
    
    public void OnChangeFood(string input)
    {
        if (string.IsNullOrEmpty(input)) input = EmptyString;
        ParseTextTags();
    }

    /// <summary>
    /// Saves the raw field texts and the dropdown indices, not the pronoun enum or the placeholder
    /// strings.
    /// </summary>
    public void OnContinueButtonPress()
    {
        SaveDataManager saveDataInstance = SaveDataManager.Instance;

        saveDataInstance.AddValue("PLAYER_NAME", nameInput.text);
        saveDataInstance.AddValue("PLAYER_PRONOUN", pronounInput.value);
        saveDataInstance.AddValue("PLAYER_NICKNAME", nicknameInput.text);
        saveDataInstance.AddValue("PLAYER_MEAL", mealInput.text);
        saveDataInstance.AddValue("PLAYER_DRINK", drinkInput.text);
        saveDataInstance.AddValue("PLAYER_SEASON", seasonInput.value);
        
        loadNextLevelComponent.FadeAndLoadNextLevel();
    }
}
