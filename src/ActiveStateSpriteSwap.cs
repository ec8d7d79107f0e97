/*
 * Switches a UI button between a resting look and an active look. Activation swaps the Image
 * sprite to SwapSprite and shows the MaxMin and AltMaxMin texts, the limit images and the bar
 * fills. It also tints the chosen child texts and the icon with togColor and swaps each OffImages
 * sprite. Deactivation restores what Start recorded. Start must run first: it caches components,
 * builds the tint lists, stores the original colour and sprites, and hides the extras.
 * ActiveStateToggle and ActiveStateSet both set _actived and then call ChangeSpriteOnState, and
 * OnDisable can reset the state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(Image))]
public class ActiveStateSpriteSwap : MonoBehaviour
{
    // Image / Text Fields
    public Button myButton;
    /// <summary>
    /// Fetched from this GameObject in Start when unassigned; its sprite at that moment becomes
    /// ActiveSprite.
    /// </summary>
    Image myImage;
    public Text[] MaxMin;
    public TextMeshProUGUI[] AltMaxMin;
    public Text txt_label;
    public TextMeshProUGUI txt_altLabel;
    /// <summary>
    /// Resting sprite restored on deactivation, captured from myImage in Start or in the fallback
    /// branch of ChangeSpriteOnState.
    /// </summary>
    Sprite ActiveSprite;
    Sprite OriginalSprite;
    /// <summary>
    /// Sprite shown while active; when left unassigned, Start uses the Button's pressed sprite from
    /// its SpriteState.
    /// </summary>
    public Sprite SwapSprite;
    [Tooltip("For I-ASV manual controls. To disable when the Frame sprite is switched.")]
    [SerializeField] Image img_whiteBackground;
    [SerializeField] GameObject go_barFill;
    [SerializeField] GameObject go_altBarFill;
    /// <summary>
    /// Child texts tinted with togColor while active; Start removes the label, MaxMin entries and,
    /// for alarm limits, the Unit text.
    /// </summary>
    List<Text> list_txtToChange = new List<Text>();
    List<TextMeshProUGUI> list_altTxtToChange = new List<TextMeshProUGUI>();
    public Image Tri;
    public Image DynMaxLim;
    public Image DynMinLim;

    [SerializeField] Image img_iconEnumerator;
    [SerializeField] bool b_isAlarmLimit;
    public bool bToggleTextColor;
    public Color togColor;
    /// <summary>
    /// Taken from the first remaining plain text, or from the first TMP text when there are none,
    /// and restored to every tinted text and the icon.
    /// </summary>
    private Color textOriginalColor;
    public Text tToChange;
    public TextMeshProUGUI alttToChange;

    ParameterLogic _sceneParamLog;

    ParamControl myParamControl;

    bool _actived;

    // Economiser Fields
    bool b_isSettingHeight;

    public bool DestroyMe;

    public bool StateActived
    {
        get { return _actived; }
        set { _actived = value; }
    }

    private void Start()
    {
        // Object.Destroy is deferred to the end of the frame, so the setup below still runs in
        // this call.
        if (DestroyMe)
        {
            Object.Destroy(this);
        }

        if (myButton == null)
        {
            myButton = gameObject.GetComponent<Button>();
        }

        if (myImage == null)
        {
            myImage = gameObject.GetComponent<Image>();
        }

        if (myParamControl == null)
        {
            myParamControl = gameObject.GetComponent<ParamControl>();
        }

        // GetComponentsInChildren also returns components on this GameObject and, by default,
        // skips inactive ones.
        list_txtToChange = GetComponentsInChildren<Text>().ToList();

        ButtonRefHolder butt = GetComponent<ButtonRefHolder>();
        if (butt != null)
        {
            // For these two ids, the first child text reading exactly "F" and the first reading
            // "P" are kept untinted; Find yields null when nothing matches, and removing null
            // changes nothing.
            if (butt.unity_ID.Equals("P_trigger") || butt.unity_ID.Equals("Flow_trigger"))
            {
                list_txtToChange.Remove(list_txtToChange.Find((entry) => entry.text.Equals("F")));
                list_txtToChange.Remove(list_txtToChange.Find((entry) => entry.text.Equals("P")));
            }
        }

        if (list_txtToChange.Count > 0)
        {
            // Replaces any Inspector value with the first child text whose GameObject name
            // contains "Label", or with null.
            txt_label = list_txtToChange.Find((txt) => txt.gameObject.name.Contains("Label"));
            foreach (Text Max_Min in MaxMin)
            {
                if (list_txtToChange.Contains(Max_Min))
                {
                    list_txtToChange.Remove(Max_Min);
                }
            }
            if (list_txtToChange.Contains(txt_label))
            {
                list_txtToChange.Remove(txt_label);
            }

            Text refToTextUnit = list_txtToChange.Find((txt) => txt.gameObject.name.Contains("Unit"));
            // Unity's bool conversion is false for a missing or destroyed Text, so the Unit text
            // is removed only when one exists and this is an alarm limit.
            if (refToTextUnit && b_isAlarmLimit)
            {
                list_txtToChange.Remove(refToTextUnit);
            }
        }
        // TMP texts are filtered like the plain ones, but without the F/P and Unit rules.
        list_altTxtToChange = GetComponentsInChildren<TextMeshProUGUI>().ToList();
        if (list_altTxtToChange.Count > 0)
        {
            txt_altLabel = list_altTxtToChange.Find((txt) => txt.gameObject.name.Contains("Label"));
            foreach (TextMeshProUGUI Max_Min in AltMaxMin)
            {
                if (list_altTxtToChange.Contains(Max_Min))
                {
                    list_altTxtToChange.Remove(Max_Min);
                }
            }
            if (list_altTxtToChange.Contains(txt_altLabel))
            {
                list_altTxtToChange.Remove(txt_altLabel);
            }
        }

        // Only one colour is stored. With three plain texts and two TMP texts, the first plain
        // text's colour is restored to all of them.
        if (list_txtToChange.Count > 0)
        {
            textOriginalColor = list_txtToChange[0].color;
        }
        else if (list_altTxtToChange.Count > 0)
        {
            textOriginalColor = list_altTxtToChange[0].color;
        }

        if (SwapSprite == null)
        {
            SwapSprite = myButton.spriteState.pressedSprite;
        }

        // Each MaxMin and AltMaxMin entry must be non-null, since every one is hidden here and
        // toggled on each state change.
        foreach (Text MaxMInObj in MaxMin)
        {
            MaxMInObj.enabled = false;
        }
        foreach (TextMeshProUGUI AltMaxMInObj in AltMaxMin)
        {
            AltMaxMInObj.enabled = false;
        }

        if (Tri != null)
        {
            // Tri starts hidden unless isC6. ChangeSpriteOnState shows it when active and not
            // isC6, or when inactive and isC6.
            if (!ApplicationManager.Instance.isC6)
            {
                Tri.enabled = false;
            }
        }
        if (DynMaxLim != null)
        {
            DynMaxLim.enabled = false;
        }
        if (DynMinLim != null)
        {
            DynMinLim.enabled = false;
        }

        if (ActiveSprite == null)
        {
            ActiveSprite = myImage.sprite;
        }

        // Each OffImages entry must be non-null; its current sprite is stored as the one restored
        // on deactivation.
        if (OffImages != null && OffImages.Length > 0 && offImageOriginalSprites == null)
        {
            offImageOriginalSprites = new Sprite[OffImages.Length];
            for (int i = 0; i < offImageOriginalSprites.Length; i++)
            {
                offImageOriginalSprites[i] = OffImages[i].sprite;
            }

            // A single activated sprite is spread across all Off images. For example, one sprite
            // with three OffImages becomes three references to that sprite.
            if(offImageActivatedSprites != null && offImageActivatedSprites.Length == 1)
            {
                Sprite offImgActSpritesTemp = offImageActivatedSprites[0];
                offImageActivatedSprites = new Sprite[offImageOriginalSprites.Length];
                for (int i = 0; i < offImageActivatedSprites.Length; i++)
                {
                    offImageActivatedSprites[i] = offImgActSpritesTemp;
                }
            }
        }

        // Only direct children are checked; the first whose name starts with "Alt bar" is adopted
        // and hidden until activation.
        if (!go_altBarFill)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).name.StartsWith("Alt bar"))
                {
                    go_altBarFill = transform.GetChild(i).gameObject;
                    go_altBarFill.SetActive(false);
                    break;
                }
            }
        }
    }
    #region I-ASV Methods
    /// <summary>
    /// Does nothing when a ParamControl was found on this object; ActiveStateSet still changes the
    /// state in that case.
    /// </summary>
    public void ActiveStateToggle()
    {
        if (myParamControl == null)
        {
            _actived = !_actived;
            ChangeSpriteOnState();
        }
    }

    /// <summary>
    /// Visuals are reapplied even when newState equals the current state.
    /// </summary>
    public void ActiveStateSet(bool newState)
    {
        _actived = newState;
        ChangeSpriteOnState();
    }

    public bool GetActiveState()
    {
        return _actived;
    }

    /// <summary>
    /// Applies every visual for the current _actived value, using the lists, colour and sprites
    /// prepared in Start.
    /// </summary>
    private void ChangeSpriteOnState()
    {
        if (_actived)
        {
            if (img_whiteBackground)
            {
                img_whiteBackground.gameObject.SetActive(false);
            }

            if (myImage != null && SwapSprite != null)
            {
                myImage.sprite = SwapSprite;

                // Bar fills are shown only in this branch, where myImage is already cached.
                if (go_barFill) { go_barFill.SetActive(true); }
                if (go_altBarFill) { go_altBarFill.SetActive(true); }
            }
            else if (SwapSprite != null)
            {
                // Reached when myImage is still null, such as a call before Start. References are
                // fetched here and the current sprite is kept as ActiveSprite before the swap.
                myButton = gameObject.GetComponent<Button>();
                myImage = gameObject.GetComponent<Image>();
                myParamControl = gameObject.GetComponent<ParamControl>();
                ActiveSprite = myImage.sprite;
                myImage.sprite = SwapSprite;
            }
            foreach (Text Max_Min in MaxMin)
            {
                Max_Min.enabled = true;
            }
            foreach (TextMeshProUGUI altMax_Min in AltMaxMin)
            {
                altMax_Min.enabled = true;
            }

            if (Tri != null)
            {
                if (!ApplicationManager.Instance.isC6)
                {
                    Tri.enabled = true;
                }
                else
                {
                    Tri.enabled = false;
                }
            }
            if (DynMaxLim != null)
            {
                DynMaxLim.enabled = true;
            }
            if (DynMinLim != null)
            {
                DynMinLim.enabled = true;
            }

            // With bDisableOnClick, the button stays non-interactable while active and becomes
            // interactable again on deactivation.
            if (bDisableOnClick) { myButton.interactable = false; }

            // TMP texts are tinted only when the plain Text list is empty, matching the source of
            // textOriginalColor.
            if (list_txtToChange.Count > 0)
            {
                foreach (Text txt in list_txtToChange)
                {
                    txt.color = togColor;
                }
            }
            else if (list_txtToChange.Count == 0 && list_altTxtToChange.Count > 0)
            {
                foreach (TextMeshProUGUI txt in list_altTxtToChange)
                {
                    txt.color = togColor;
                }
            }

            if (img_iconEnumerator)
            {
                img_iconEnumerator.color = togColor;
            }

            // offImageActivatedSprites must have at least as many entries as OffImages, because
            // both are indexed by the same i.
            if (OffImages != null && offImageOriginalSprites != null && offImageActivatedSprites != null)
            {
                for (int i = 0; i < OffImages.Length; i++)
                {
                    OffImages[i].sprite = offImageActivatedSprites[i];
                }
            }

        }
        else
        {
            // Deactivation hides the bar fills and brings the white background back.
            if (go_barFill) { go_barFill.SetActive(false); }
            if (go_altBarFill) { go_altBarFill.SetActive(false); }

            myImage.sprite = ActiveSprite;

            if (img_whiteBackground)
            {
                img_whiteBackground.gameObject.SetActive(true);
            }

            foreach (Text Max_Min in MaxMin)
            {
                Max_Min.enabled = false;
            }
            foreach (TextMeshProUGUI altMax_Min in AltMaxMin)
            {
                altMax_Min.enabled = false;
            }

            if (bDisableOnClick) { myButton.interactable = true; }

            if (Tri != null)
            {
                if (ApplicationManager.Instance.isC6)
                {
                    Tri.enabled = true;
                }
                else
                {
                    Tri.enabled = false;
                }
            }
            if (DynMaxLim != null)
            {
                DynMaxLim.enabled = false;
            }
            if (DynMinLim != null)
            {
                DynMinLim.enabled = false;
            }

            if (list_txtToChange.Count > 0)
            {
                foreach (Text txt in list_txtToChange)
                {
                    txt.color = textOriginalColor;
                }
            }
            else if (list_txtToChange.Count == 0 && list_altTxtToChange.Count > 0)
            {
                foreach (TextMeshProUGUI txt in list_altTxtToChange)
                {
                    txt.color = textOriginalColor;
                }
            }

            if (img_iconEnumerator)
            {
                img_iconEnumerator.color = textOriginalColor; ;
            }

            // Uses the sprites stored in Start, so Off images return to the look they had before
            // the first activation.
            if (OffImages != null && offImageOriginalSprites != null && offImageActivatedSprites != null)
            {
                for (int i = 0; i < OffImages.Length; i++)
                {
                    OffImages[i].sprite = offImageOriginalSprites[i];
                }
            }
        }
    }
    #endregion

    public Image[] OffImages;
    Sprite[] offImageOriginalSprites;
    public Sprite[] offImageActivatedSprites;

    public bool bResetOnDisable;
    /// <summary>
    /// Disables on click should only occur on navigation buttons.
    /// </summary>
    public bool bDisableOnClick;

    /// <summary>
    /// With bResetOnDisable, an active button returns to its resting look whenever this component
    /// or its GameObject is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (_actived && bResetOnDisable)
        {
            ActiveStateSet(false);
        }
    }
}

/// <summary>
/// Serializable so that Unity can show and save it inside another component's Inspector fields.
/// </summary>
[System.Serializable]
public class IdText
{
    /// <summary>
    /// Pairs an id string with one plain Text and one TextMeshProUGUI reference.
    /// </summary>
    public string id;
    public Text T;
    public TextMeshProUGUI altT;
}

/// <summary>
/// Serializable pair of a mode string and a flag, editable in the Inspector.
/// </summary>
[System.Serializable]
public class ActiveMode
{
    public string mode;
    /// <summary>
    /// New instances start active unless set otherwise.
    /// </summary>
    public bool active = true;
}
