/*
 * Shows one of three sprites (idle, looking up, looking down) for a named emotion on a
 * SpriteRenderer, and mirrors it left or right. SetEmotion fills the three cached sprites from
 * DisplayCharacterCreationTexture when that is assigned, otherwise from the first matching entry
 * in emotionSpriteSets, then reapplies whichever direction was showing. Unless manualFaceSwitching
 * is set, OnRenderObject drives AutoSwitchFace. That compares the object's screen position with
 * the previous call and picks up, down or idle plus a flip, at most once per minSwitchTime
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FaceSwitcher : MonoBehaviour
{
    public enum SpriteType { Face, Legs }

    /// <summary>
    /// Filled from the same GameObject in OnEnable and OnValidate when left empty; RequireComponent
    /// ensures one exists there.
    /// </summary>
    public SpriteRenderer spriteRenderer;
    public SpriteType spriteType;

    /// <summary>
    /// Applied by Start and OnValidate. SetEmotion overwrites it even when no set matches, so it
    /// holds the latest requested name.
    /// </summary>
    public string emotionToDisplay;
    public List<EmotionSpriteSet> emotionSpriteSets;

    /// <summary>
    /// When true, sprites change only through the public Set methods and SetEmotion.
    /// </summary>
    public bool manualFaceSwitching = false;
    public float minSwitchTime = 1;
    /// <summary>
    /// When false, auto-switching changes only the up, down or idle sprite and leaves flipX alone.
    /// </summary>
    public bool autoSwitchDirection = true;
    /// <summary>
    /// True shortens the Start delay by one frame; it does not remove the 0.1 second wait.
    /// </summary>
    public bool updateEmotionAtStart = false;

    /// <summary>
    /// These hold the current emotion's sprites. A Set method leaves the renderer unchanged when
    /// its sprite is null, and GetCurrentLookDirection matches the shown sprite against them by
    /// reference.
    /// </summary>
    private Sprite _idle;
    private Sprite _lookUp;
    private Sprite _lookDown;

    /// <summary>
    /// Written on every AutoSwitchFace call, including throttled ones, so movement is measured only
    /// over the last call interval.
    /// </summary>
    private Vector3 _prevPosition;
    /// <summary>
    /// Starts at 0, so the first evaluation waits until Time.time exceeds minSwitchTime.
    /// </summary>
    private float _lastSwitch;

    private Camera _camera;

    /// <summary>
    /// When assigned, SetEmotion takes sprites from here and ignores emotionSpriteSets.
    /// </summary>
    public DisplayCharacterCreationTexture displayCharacterCreationTexture;

    private void OnEnable()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    private IEnumerator Start()
    {
        if (updateEmotionAtStart == false)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.1f);
        SetEmotion(emotionToDisplay);
    }

    private void RetrieveCharacterCreationTexturesToDisplay(string emotion)
    {
        // Read before the cache is overwritten, because the check compares the shown sprite with
        // the old cached sprites. Read afterwards, it would usually find no match and report idle.
        var currentLookDirection = GetCurrentLookDirection();

        // Only these six exact names are handled; any other leaves the cache unchanged, though the
        // direction is still reapplied below. Face loads sprites named by direction plus emotion
        // suffix. Legs resets selectedTexture to 0 and uses that sprite for all three. Custom uses
        // the current selection for all three.
        switch (emotion)
        {
            case "Normal":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Up");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Down");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
            case "Happy":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Happy");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Up Happy");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Down Happy");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
            case "Sad":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Sad");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Up Sad");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Down Sad");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
            case "Determined":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Determined");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Up Determined");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Down Determined");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
            case "Scared":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Scared");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Up Scared");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Look Down Scared");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
            case "Spleened":
                switch (displayCharacterCreationTexture.saveDataType)
                {
                    case DisplayCharacterCreationTexture.SaveDataType.Face:
                        // Spleened loads the idle sprite into all three slots, so vertical
                        // movement shows no change.
                        _idle = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Spleened");
                        _lookUp = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Spleened");
                        _lookDown = displayCharacterCreationTexture.GetSpriteFromSelectedSet("Idle Spleened");
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Legs:
                        displayCharacterCreationTexture.selectedTexture = 0;
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                    case DisplayCharacterCreationTexture.SaveDataType.Custom:
                        _idle = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookUp = displayCharacterCreationTexture.GetSelectedTexture();
                        _lookDown = displayCharacterCreationTexture.GetSelectedTexture();
                        break;
                }
                break;
        }

        UpdateSpriteBasedOnCurrentDirection(currentLookDirection);
    }

    /// <summary>
    /// Unity calls this after a camera renders, so auto-switching is driven by rendering rather
    /// than Update.
    /// </summary>
    private void OnRenderObject()
    {
        if (!manualFaceSwitching)
        {
            AutoSwitchFace();
        }
    }

    private void AutoSwitchFace()
    {
        // Camera.main is looked up only while none is cached; with no camera the method returns
        // before updating _prevPosition.
        if (_camera == null)
        {
            _camera = Camera.main;
        }

        if (_camera == null)
        {
            return;
        }

        var pos = transform.position;
        // Example: with minSwitchTime 1 and the last evaluation at 3.0 s, the next runs on the
        // first call after 4.0 s.
        if (Time.time - _lastSwitch > minSwitchTime)
        {
            // Unity's Vector3 equality treats nearly equal positions as equal, so tiny drift
            // counts as standing still.
            if (pos != _prevPosition)
            {
                // Viewport coordinates run from 0 to 1 across the screen, so the signs of the
                // difference give screen up/down and left/right whatever the camera angle.
                var pointOnScreen = _camera.WorldToViewportPoint(pos);
                var pointOnScreenPrev = _camera.WorldToViewportPoint(_prevPosition);

                var changeInPointOnScreen = pointOnScreen - pointOnScreenPrev;
                changeInPointOnScreen.z = 0;

                // A purely horizontal screen move, with y exactly 0, leaves the vertical sprite as
                // it was.
                if (changeInPointOnScreen.y > 0)
                {
                    SetLookUp();
                }
                else if (changeInPointOnScreen.y < 0)
                {
                    SetLookDown();
                }

                if (autoSwitchDirection)
                {
                    if (changeInPointOnScreen.x > 0)
                    {
                        SetLookRight();
                    }
                    else if (changeInPointOnScreen.x < 0)
                    {
                        SetLookLeft();
                    }
                }
            }
            else
            {
                // No movement resets to idle but keeps the current flip.
                SetIdle();
            }

            _lastSwitch = Time.time;
        }

        _prevPosition = pos;
    }

    public void SetLookRight()
    {
        spriteRenderer.flipX = false;
    }

    public void SetLookLeft()
    {
        spriteRenderer.flipX = true;
    }

    public void SetLookDown()
    {
        if (_lookDown == null)
        {
            return;
        }

        spriteRenderer.sprite = _lookDown;
    }

    public void SetLookUp()
    {
        if (_lookUp == null)
        {
            return;
        }

        spriteRenderer.sprite = _lookUp;
    }

    public void SetIdle()
    {
        if (_idle == null)
        {
            return;
        }

        spriteRenderer.sprite = _idle;
    }

    /// <summary>
    /// Bypasses the cache, so afterwards GetCurrentLookDirection reports 0 and a later SetEmotion
    /// shows idle, unless this sprite is one of the cached ones.
    /// </summary>
    public void SetCustomSprite(Sprite customSprite)
    {
        spriteRenderer.sprite = customSprite;
    }

    /// <summary>
    /// The direction is captured before the cache changes, so the new emotion keeps looking up,
    /// down or idle as before.
    /// </summary>
    public void SetEmotion(string emotion)
    {
        emotionToDisplay = emotion;

        if (displayCharacterCreationTexture != null)
        {
            RetrieveCharacterCreationTexturesToDisplay(emotion);
            return;
        }

        // Matches name exactly and case-sensitively; among duplicate names the first entry wins.
        var emotionSpriteSet = emotionSpriteSets.FirstOrDefault(set => set.name == emotion);

        if (emotionSpriteSet != null)
        {
            var currentLookDirection = GetCurrentLookDirection();

            _idle = emotionSpriteSet.idle;
            _lookUp = emotionSpriteSet.lookUp;
            _lookDown = emotionSpriteSet.lookDown;

            UpdateSpriteBasedOnCurrentDirection(currentLookDirection);
        }
        else
        {
            // On no match, the cached sprites and the renderer stay as they were.
            Debug.Log("Can't find emotion with name '" + emotion + "'", this);
        }
    }

    /// <summary>
    /// Returns 0 for idle or unknown, 1 for up and 2 for down. _lookUp is tested first, so when
    /// cached sprites coincide, as they do for Legs, Custom and Spleened, the result is 1 and the
    /// same sprite is reapplied.
    /// </summary>
    private int GetCurrentLookDirection()
    {
        if (spriteRenderer == null)
        {
            return 0;
        }

        if (spriteRenderer.sprite == _lookUp)
        {
            return 1;
        }

        if (spriteRenderer.sprite == _lookDown)
        {
            return 2;
        }

        return 0;
    }

    private void UpdateSpriteBasedOnCurrentDirection(int currentLookDirection)
    {
        switch (currentLookDirection)
        {
            case 0:
                SetIdle();
                break;
            case 1:
                SetLookUp();
                break;
            case 2:
                SetLookDown();
                break;
        }
    }

    /// <summary>
    /// Runs in the editor when inspector values change. Setting idle first normally makes
    /// SetEmotion's direction check find the idle sprite, so the preview shows the idle pose of
    /// emotionToDisplay.
    /// </summary>
    private void OnValidate()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (spriteRenderer != null)
        {
            SetIdle();
        }

        SetEmotion(emotionToDisplay);
    }

    /// <summary>
    /// One named emotion for the list path; a null sprite here leaves the renderer unchanged for
    /// that direction.
    /// </summary>
    [Serializable]
    public class EmotionSpriteSet
    {
        public string name;
        public Sprite idle;
        public Sprite lookUp;
        public Sprite lookDown;
    }
}
