/*
 * Drives the hot-button panel that edits the parameter in GlobalVariables.activeControl while
 * GlobalVariables.hotParamControl is set. Update shows or hides the panel's objects when the hot
 * control appears or goes away. While the panel is shown, Update keeps the slider range and value
 * in step with the mode manager, and pressing Return copies the hot control to
 * clickedParamControl. Releasing a dragged slider records a target in SliderDeActivated, and later
 * calls step the parameter with manager.Increase or Decrease until it reaches the target or stops
 * changing. OnEndEdit, hiding the panel and losing either control all clear that stepping state.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class HotButtonControl : MonoBehaviour
{
    /// <summary>
    /// Taken from VentilatorLogic in Start and fetched again every Update while null; every
    /// parameter read and step goes through it.
    /// </summary>
    private DummyParamSingletonsModeManager manager;
    /// <summary>
    /// Starts true so that the first Update with no hot control runs the hide branch once; after
    /// that it flips only when the hot control appears or disappears.
    /// </summary>
    private bool active = true;
    public GameObject[] hotButtonControls;
    public Image myImage;
    public GameObject HotButtonBlockPanel;
    public RectTransform HotButtonFacade;
    public Text CurrentValueText;
    public Text MaxValueText;
    public Text MinValueText;
    public Slider myHotSlider;
    public SliderInterface mySliderInterface;
    private bool b_hasStarted = false;


    void Start()
    {
        if (myImage == null)
            myImage = gameObject.GetComponent<Image>();

        manager = VentilatorLogic.Instance.SingletonsModeManager;
        // When the hot-control edit ends, all stepping flags are cleared, so a pending step toward
        // a slider target stops.
        EventSystemExtension.EndedEditingHotControl.AddListener(OnEndEdit);
    }

    void OnDestroy()
    {
        EventSystemExtension.EndedEditingHotControl.RemoveListener(OnEndEdit);
    }

    //Apparently some edge users can activate the HC without editing it, and not changing the value.
    //They could cause the BWAlertControl to restart and the knob to move. So there is now slider activated vars to take care of this.
    void OnEndEdit()
    {
        increastUntilTarget = false;
        sliderActivated = false;
        decreaseUntilTarget = false;
    }

    private float f_curSliderValue;
    /// <summary>
    /// True while the user holds the slider, between SliderActivated and SliderDeActivated; while
    /// it is set, UpdateView neither steps the parameter nor overwrites the slider value.
    /// </summary>
    private bool sliderActivated = false;

    public void ConfirmHotButton()
    {
        if (GlobalVariables.hotParamControl != null)
        {
            // Only a hot control that has a myBRef becomes the clicked control; otherwise
            // confirming does nothing.
            if (GlobalVariables.hotParamControl.myBRef != null)
            {
                GlobalVariables.clickedParamControl = GlobalVariables.hotParamControl;
            }
        }
    }

    public void CancelHotButton()
    {
        GlobalVariables.clickedParamControl = null;
    }

    // Update is called once per frame
    void Update()
    {
        if (manager != null)
        {
            // Both branches test active, so the objects are toggled once per transition and not on
            // every frame.
            if (GlobalVariables.hotParamControl != null && hotButtonControls != null && (!active))
            {
                foreach (GameObject go in hotButtonControls)
                {
                    go.SetActive(true);
                }
                if (myImage != null)
                    myImage.enabled = true;
                active = true;
                b_hasStarted = false;
            }
            else if (GlobalVariables.hotParamControl == null && hotButtonControls != null && (active))
            {
                foreach (GameObject go in hotButtonControls)
                {
                    go.SetActive(false);
                }
                if (myImage != null)
                    myImage.enabled = false;
                active = false;
            }

            if (active)
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    ConfirmHotButton();
                }
                UpdateView();

                if (HotButtonBlockPanel != null)
                {
                    // The block panel opens once per edit, when the hot parameter is marked dirty,
                    // and the facade is reset only at that moment.
                    if (GlobalVariables.HotParamIsDirty && !HotButtonBlockPanel.activeSelf)
                    {
                        HotButtonBlockPanel.SetActive(true);

                        //resetting the Hot Button UI so it always starts at the same spot.
                        if (HotButtonFacade != null)
                        {
                            // The facade is zeroed, moved under the hot control with its local
                            // coordinates kept, zeroed again there, then reparented to the block
                            // panel with its world position kept, so it lands over the hot
                            // control's spot on screen.
                            HotButtonFacade.sizeDelta = new Vector2(0, 0);
                            HotButtonFacade.anchoredPosition = new Vector2(0, 0);
                            HotButtonFacade.transform.SetParent(GlobalVariables.hotParamControl.transform, false);
                            HotButtonFacade.transform.localScale = Vector3.one;
                            HotButtonFacade.sizeDelta = new Vector2(0, 0);
                            HotButtonFacade.anchoredPosition = new Vector2(0, 0);
                            HotButtonFacade.transform.SetParent(HotButtonBlockPanel.transform, true);
                        }
                    }
                }

            }
            // When the panel is hidden, all stepping is cleared so nothing keeps changing the
            // parameter afterwards.
            if (!active)
            {
                increastUntilTarget = false;
                decreaseUntilTarget = false;
                sliderActivated = false;
                if (HotButtonBlockPanel != null)
                {
                    HotButtonBlockPanel.SetActive(false);
                }
            }
        }//manager null
        else
        {
            // Until a manager is available, no other work happens in Update; the lookup is
            // repeated next frame.
            manager = VentilatorLogic.Instance.SingletonsModeManager;
        }

    }

    /// <summary>
    /// True while a drag is in progress or a step toward the slider target is still pending.
    /// </summary>
    public bool SliderFinalizing()
    {
        bool b_sf = false;
        if(sliderActivated || decreaseUntilTarget || increastUntilTarget)
        {
            b_sf = true;
        }
        return b_sf;
    }

    public void SliderActivated()
    {
        // With no slider assigned, drags are ignored.
        if (myHotSlider != null)
        {
            sliderActivated = true;
        }
    }

    /// <summary>
    /// These are set by SliderDeActivated to move the parameter toward targetValue, and cleared by
    /// the step methods once the target is reached.
    /// </summary>
    private bool decreaseUntilTarget = false;
    private bool increastUntilTarget = false;
    public float targetValue;

    public void SliderDeActivated()
    {
        if (myHotSlider != null)
        {
            if (sliderActivated)
            {
                // Example: releasing the slider at 8 while the edit value is 5 sets
                // increastUntilTarget. Equal values set neither flag, so nothing steps.
                targetValue = myHotSlider.value;

                float f_curParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

                if (f_curParamValue < targetValue)
                {
                    increastUntilTarget = true;
                }
                else if (f_curParamValue > targetValue)
                {
                    decreaseUntilTarget = true;
                }
            }
        }
        // This is cleared even with no slider, which hands control from the drag over to the
        // stepping flags.
        sliderActivated = false;
    }

    public void IncreaseActiveParam()
    {
        if (manager != null)
        {
            if (GlobalVariables.activeControl != null && GlobalVariables.hotParamControl != null)
            {
                // Reading the value before the step lets the stop test notice a step that changed
                // nothing, such as one at the parameter's limit.
                float f_curParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                manager.Increase(GlobalVariables.activeControl, GlobalVariables.hotParamControl);

                if (increastUntilTarget)
                {
                    float f_newParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

                    // Stepping ends at or past the target, or when Increase left the value
                    // unchanged. Example: with target 8, steps 5→6→7→8 stop at 8; a limit at 7
                    // stops on 7→7.
                    if (f_newParamValue >= targetValue || Mathf.Approximately(f_curParamValue, f_newParamValue))
                    {
                        increastUntilTarget = false;
                    }
                }
            }
            else
            {
                increastUntilTarget = false;
                sliderActivated = false;
            }
        }//manager null
    }

    public void DecreaseActiveParam()
    {
        if (manager != null)
        {
            if (GlobalVariables.activeControl != null && GlobalVariables.hotParamControl != null)
            {
                float f_curParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

                manager.Decrease(GlobalVariables.activeControl, GlobalVariables.hotParamControl);

                if (decreaseUntilTarget)
                {
                    float f_newParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

                    // Mirrors the upward stop test: stepping ends at or below the target, or when
                    // Decrease changed nothing.
                    if (f_newParamValue <= targetValue || Mathf.Approximately(f_curParamValue, f_newParamValue))
                    {
                        decreaseUntilTarget = false;
                    }
                }
            }
            else if (GlobalVariables.activeControl == null || GlobalVariables.hotParamControl == null)
            {
                decreaseUntilTarget = false;
                sliderActivated = false;
            }
        }//manager null
    }

    /// <summary>
    /// OnGUI can run several times per frame, and each call may take one more step toward the
    /// slider position, so during a drag the parameter follows the slider live.
    /// </summary>
    private void OnGUI()
    {
        if (manager != null && GlobalVariables.activeControl != null && GlobalVariables.hotParamControl != null && CurrentValueText != null)
        {
            float f_curParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

            // Flow_pattern is displayed straight from the slider and is never stepped from here.
            if (!GlobalVariables.activeControl.unity_ID.Equals("Flow_pattern"))
            {
                // When Utils.Approximately reports that the slider and the edit value differ, one
                // step is taken in the slider's direction.
                if (!Utils.Approximately(myHotSlider.value, f_curParamValue, -11111f) )
                {
                    if (myHotSlider.value > f_curParamValue)
                    {
                        IncreaseActiveParam();
                    }
                    else if (myHotSlider.value < f_curParamValue)
                    {
                        DecreaseActiveParam();
                    }
                }

                // The display text comes from the manager rather than the slider, so it shows the
                // value after this call's step.
                string valString = manager.ReturnNewValue(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);

                CurrentValueText.text = valString;
            }
            else
            {
                CurrentValueText.text = myHotSlider.value.ToString();
            }
            // Every OnGUI call forwards the displayed text, whether it changed or not.
            EventSystemExtension.TriggerParamLiveRefresh(CurrentValueText.text);
        }
    }

    void UpdateView()
    {
        if (GlobalVariables.activeControl != null && GlobalVariables.hotParamControl != null)
        {
            if (CurrentValueText != null)
            {
                
                if (sliderActivated || increastUntilTarget || decreaseUntilTarget)
                {
                    // Stepping from here runs only after the slider is released; during a drag the
                    // steps come from OnGUI instead.
                    if (!sliderActivated && increastUntilTarget)
                    {
                        IncreaseActiveParam();
                    }
                    else if (!sliderActivated && decreaseUntilTarget)
                    {
                        DecreaseActiveParam();
                    }
                }
            }

            if (MaxValueText != null)
            {
                string maxValString = manager.ReturnNewDynamicMaxValue(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                MaxValueText.text = maxValString;
            }

            if (MinValueText != null)
            {
                string minValString = manager.ReturnNewDynamicMinValue(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                MinValueText.text = minValString;
            }

            if (myHotSlider != null)
            {
                float f_newMinVal = 0;
                float f_newMaxVal = 0;

                // While dragging or stepping, only the range is refreshed, so the slider keeps the
                // user's position. Otherwise the slider snaps to the current edit value.
                if (sliderActivated || increastUntilTarget || decreaseUntilTarget)
                {
                    f_newMaxVal = manager.GetMaxValueFloatForSlider(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                    myHotSlider.maxValue = f_newMaxVal;

                    f_newMinVal = manager.GetMinValueFloatForSlider(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                    myHotSlider.minValue = f_newMinVal;
                }
                else
                {
                    f_newMaxVal = manager.GetMaxValueFloatForSlider(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                    f_newMinVal = manager.GetMinValueFloatForSlider(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                    myHotSlider.minValue = f_newMinVal;
                    myHotSlider.maxValue = f_newMaxVal;

                    float f_newParamValue = manager.GetEditValueFloat(GlobalVariables.activeControl.unity_ID, GlobalVariables.activeControl.bIsVirtual);
                    myHotSlider.value = f_newParamValue;
                }
            }
                
        }//!null
        else if (GlobalVariables.activeControl == null || GlobalVariables.hotParamControl == null)
        {
            // Losing either control cancels any drag or pending step.
            increastUntilTarget = false;
            decreaseUntilTarget = false;
            sliderActivated = false;
        }
    }
}
