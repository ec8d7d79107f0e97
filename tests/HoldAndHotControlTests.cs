/*
 * Drives the hold-maneuver manager and the hot-button editing controls against a running
 * ventilator, one 20 ms frame at a time, and checks timing, flags and settings through
 * ParameterLogic and the mode manager. HoldScene and HotScene build each component with its child
 * controls stored in private fields while the object is inactive, then activate it; Control adds a
 * ParamControl that a click makes hot. Timings are derived from the Rate and I_E settings rather
 * than fixed, and Until hands back the last sample before its condition held.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VentBackend;
using Xunit;
using static UnityEngine.EngineHost;

public class HoldAndHotControlTests : TestScene
{
    Button inspHold, inspActive, expActive;
    Image fill;
    Text seconds;
    /// <summary>
    /// Counts clicks on the trend-cursor button, which the expiratory hold test expects exactly
    /// once.
    /// </summary>
    int trendClicks;

    static ParameterLogic Logic => VentilatorLogic.Instance.parameterLogic;
    static DummyParamSingletonsModeManager Manager => VentilatorLogic.Instance.SingletonsModeManager;
    static float Setting(string id) => Manager.GetEditValueFloat(id, false);
    static void Frame() => RunFrame(0.02f);

    HoldManager HoldScene()
    {
        Ventilator();
        GameObject go = Inactive("HoldManager");
        HoldManager hold = go.AddComponent<HoldManager>();
        // Makes a child component, sets its starting active state and stores it in the manager's
        // private field of the same name; both active buttons and the fill bar start hidden.
        T Field<T>(string name, bool active = true) where T : Component
        {
            T component = Make<T>(name, go);
            component.gameObject.SetActive(active);
            SetField(hold, name, component);
            return component;
        }
        inspHold = Field<Button>("btn_inspHold");
        // The inspiratory button asks for maneuver 1; the tests call maneuver 2 directly for the
        // expiratory hold.
        inspHold.onClick.AddListener(() => hold.StartHoldManeuver(1));
        Field<Button>("btn_expHold");
        inspActive = Field<Button>("btn_inspHold_active", false);
        expActive = Field<Button>("btn_expHold_active", false);
        Field<Button>("btn_trendCursor").onClick.AddListener(() => trendClicks++);
        fill = Field<Image>("img_maneuverFillBar", false);
        seconds = Field<Text>("txt_secondsCount");
        SetField(hold, "go_fillBar", fill.gameObject);
        SetField(hold, "go_clickBlockerRegular", new GameObject());
        SetField(hold, "go_toolsContainer", new GameObject());
        go.SetActive(true);
        Frame();
        return hold;
    }

    static HotButtonControl HotScene()
    {
        Ventilator();
        GameObject go = Inactive("HotButtonControl");
        HotButtonControl hot = go.AddComponent<HotButtonControl>();
        hot.myHotSlider = Make<Slider>("Slider", go);
        hot.hotButtonControls = new[] { hot.myHotSlider.gameObject };
        hot.CurrentValueText = Make<Text>("Value", go);
        hot.MinValueText = Make<Text>("Min", go);
        hot.MaxValueText = Make<Text>("Max", go);
        hot.HotButtonBlockPanel = Inactive("BlockPanel");
        hot.HotButtonFacade = Make<RectTransform>("Facade");
        go.SetActive(true);
        return hot;
    }

    static ParamControl Control(string id, bool withRef = true)
    {
        GameObject go = Inactive(id);
        go.AddComponent<ActiveStateSpriteSwap>();
        // Without the ButtonRefHolder, Return leaves the control hot, as the Return test checks.
        if (withRef) go.AddComponent<ButtonRefHolder>().unity_ID = id;
        ParamControl control = go.AddComponent<ParamControl>();
        control.unity_ID = id;
        go.SetActive(true);
        Frame();
        return control;
    }

    static void Click(ParamControl control)
    {
        control.GetComponent<Button>().onClick.Invoke();
        Frame();
    }

    /// <summary>Runs 20 ms frames, one ventilated sample each, until done; returns the flags and volume of the sample before.</summary>
    static (uint flags, float volume) Until(System.Func<bool> done)
    {
        (uint, float) before = (Logic.LastFlags, Logic.Volume);
        // before is taken ahead of each frame, so when done turns true it holds the flags and
        // volume of the last sample that failed the condition; if done holds at once it is the
        // current sample.
        while (!done())
        {
            before = (Logic.LastFlags, Logic.Volume);
            Frame();
        }
        return before;
    }

    static bool Holding(uint flag) => (Logic.LastFlags & flag) != 0;

    [Fact]
    public void InspiratoryHoldPressedInExpirationHoldsTheNextBreathsEndInspiration()
    {
        HoldScene();
        float breath = 60 / Setting("Rate");
        // Half a breath in, with bit 12 still clear, is where the button is pressed.
        Run(breath / 2);
        Assert.False(Holding(1u << 12));
        inspHold.onClick.Invoke();

        (uint flags, float volume) endInspiration = Until(() => Holding(1u << 17));
        // At Rate 15 and I_E 0.5, for example, a breath is 4 s and inspiration 4 × 0.5 / 1.5 ≈
        // 1.33 s, so bit 17 first shows between 5.33 s and 5.35 s, at the end of the second
        // breath's inspiration.
        float inspiration = breath * Setting("I_E") / (1 + Setting("I_E"));
        // The first sample after inspiration: the breaths start one frame in.
        Assert.InRange(Time.time - 0.02f, breath + inspiration, breath + inspiration + 0.021f);
        Assert.NotEqual(0u, endInspiration.flags & (1u << 12));
        Assert.True(fill.gameObject.activeSelf);
        // Five seconds later flow is still zero and the volume is the one reached at the end of
        // inspiration.
        Run(5f);
        Assert.Equal(0f, Logic.Flow);
        Assert.Equal(endInspiration.volume, Logic.Volume);
    }

    [Fact]
    public void ExpiratoryHoldPressedInInspirationStartsAtTheEndOfExpirationAndTheBarFillsBeforeItEnds()
    {
        (float fill, string seconds) atEnd = default;
        // Captures the bar and counter text at the moment EndExpHold is raised.
        EventSystemExtension.EndExpHold.AddListener(() => atEnd = (fill.fillAmount, seconds.text));
        HoldManager hold = HoldScene();
        hold.StartHoldManeuver(2);
        Assert.True(Holding(1u << 12));

        (uint flags, float volume) endExpiration = Until(() => Holding(1u << 18));
        float started = Time.time;
        // The hold starts one frame after the first breath ends, compared to three decimals.
        Assert.Equal(60 / Setting("Rate"), started - 0.02f, 3);
        Assert.Equal(0u, endExpiration.flags & (1u << 12));
        Assert.Equal(0f, Logic.Flow);
        Assert.True(expActive.interactable);

        Until(() => !Holding(1u << 18));
        // The hold lasts 11 s; when it ends the bar is full, the counter reads 10, bit 12 is set
        // again and the trend cursor was clicked once.
        Assert.Equal(started + 11, Time.time, 3);
        Assert.Equal(1f, atEnd.fill, 3);
        Assert.Equal("10", atEnd.seconds);
        Assert.True(Holding(1u << 12));
        Assert.False(fill.gameObject.activeSelf);
        Assert.Equal(1, trendClicks);
    }

    [Fact]
    public void CancelWithdrawsARequestedHoldAndEndsARunningOneAtOnce()
    {
        HoldManager hold = HoldScene();
        hold.StartHoldManeuver(2);
        // Cancelled one second after the request, before the hold began; through the first
        // breath's end and one second more, bit 18 must never appear.
        Run(1f);
        hold.CancelHoldManeuver();
        Frame();
        Assert.True(inspHold.gameObject.activeSelf);
        uint seen = 0;
        while (Time.time < 60 / Setting("Rate") + 1)
        {
            Frame();
            seen |= Logic.LastFlags;
        }
        Assert.Equal(0u, seen & (1u << 18));

        inspHold.onClick.Invoke();
        Until(() => Holding(1u << 17));
        // A running hold ends in the very next frame.
        hold.CancelHoldManeuver();
        Frame();
        Assert.False(Holding(1u << 17));
        Assert.False(fill.gameObject.activeSelf);
        Assert.True(inspHold.gameObject.activeSelf);
    }

    [Fact]
    public void EarlyStopWaitsForTheCountsEndAndASecondStartIsIgnored()
    {
        HoldScene();
        EventSystemExtension.StartInspHold.Invoke();
        Run(1.5f);
        // Before the third second only a cancel ends the maneuver at once.
        EventSystemExtension.EndInspHold.Invoke();
        // The bar still shows, so the end request at 1.5 s was not acted on.
        Assert.True(fill.gameObject.activeSelf);

        Run(1f);
        float filled = fill.fillAmount;
        // A start event while a maneuver runs is ignored; no frame passes, so any reset of the bar
        // would show at once.
        EventSystemExtension.StartExpHold.Invoke();
        Assert.Equal(filled, fill.fillAmount);

        // About 11.5 s after the start the maneuver has ended by itself and the inspiratory button
        // is back.
        Run(9f);
        Assert.False(fill.gameObject.activeSelf);
        Assert.True(inspHold.gameObject.activeSelf);
    }

    [Fact]
    public void ADestroyedManagerNoLongerAnswersHoldEvents()
    {
        // The frame lets the destruction take effect before the event is raised.
        Object.Destroy(HoldScene());
        Frame();
        EventSystemExtension.StartInspHold.Invoke();
        Assert.False(fill.gameObject.activeSelf);
    }

    [Fact]
    public void HotControlStepsToTheSliderTargetAndConfirmsOnReturn()
    {
        HotButtonControl hot = HotScene();
        GameObject controls = hot.hotButtonControls[0];
        ParamControl pinsp = Control("Pinsp");
        ActiveStateSpriteSwap look = pinsp.GetComponent<ActiveStateSpriteSwap>();
        int ended = 0;
        EventSystemExtension.EndedEditingHotControl.AddListener(() => ended++);

        Click(pinsp);
        Assert.True(look.GetActiveState());
        Assert.True(controls.activeSelf);
        // The three texts show the mode manager's own formatted strings for Pinsp.
        Assert.Equal(Manager.ReturnNewValue("Pinsp", false), hot.CurrentValueText.text);
        Assert.Equal(Manager.ReturnNewDynamicMinValue("Pinsp", false), hot.MinValueText.text);
        Assert.Equal(Manager.ReturnNewDynamicMaxValue("Pinsp", false), hot.MaxValueText.text);

        float start = Setting("Pinsp"), target = start + 5;
        hot.SliderActivated();
        // One frame later Pinsp has moved by more than 1 yet stops more than 1 short of the
        // target, so it steps rather than jumps.
        hot.myHotSlider.value = target;
        Frame();
        Assert.InRange(Setting("Pinsp"), start + 1, target - 1);
        hot.SliderDeActivated();
        // After release, ten frames reach the target and end finalizing.
        Run(0.2f);
        Assert.Equal(target, Setting("Pinsp"));
        Assert.False(hot.SliderFinalizing());

        SetKey(KeyCode.Return, true);
        // Three frames with Return held end the edit once, turn the control's look off and hide
        // the hot controls.
        Run(0.06f);
        Assert.Equal(1, ended);
        Assert.False(look.GetActiveState());
        Assert.False(controls.activeSelf);

        Run(8f);
        // After 8 s of breaths the last breath's MDL_O_PMAX output equals PEEP plus the new Pinsp
        // to one decimal.
        Assert.Equal(Setting("PEEP") + target, Logic.LastBreathModel[(int)mdl_outNum_full_set.MDL_O_PMAX], 1);
    }

    [Fact]
    public void SteppingStopsAtTheSettingsLimit()
    {
        HotButtonControl hot = HotScene();
        Control("Rate").GetComponent<Button>().onClick.Invoke();
        // Released before the slider took Rate's range: target 0 is below Rate's minimum.
        hot.SliderActivated();
        hot.SliderDeActivated();
        Run(1f);

        // Stepping stops at Rate's slider minimum, and a further decrease leaves it there.
        float min = Manager.GetMinValueFloatForSlider("Rate", false);
        Assert.Equal(min, Setting("Rate"));
        Assert.False(hot.SliderFinalizing());
        hot.DecreaseActiveParam();
        Assert.Equal(min, Setting("Rate"));
    }

    [Fact]
    public void ReturnWithoutButtonRefLeavesTheControlHot()
    {
        HotScene();
        ParamControl rate = Control("Rate", false);
        Click(rate);
        SetKey(KeyCode.Return, true);
        Run(0.06f);

        // Return clears the clicked control but leaves rate hot.
        Assert.Null(GlobalVariables.clickedParamControl);
        Assert.Same(rate, GlobalVariables.hotParamControl);
    }

    [Fact]
    public void BlockPanelOpensOncePerDirtyEdit()
    {
        HotButtonControl hot = HotScene();
        GameObject panel = hot.HotButtonBlockPanel;
        ParamControl peep = Control("PEEP");
        Click(peep);
        Assert.False(panel.activeSelf);

        // The first change of an edit opens the panel and moves the facade under it.
        hot.IncreaseActiveParam();
        Frame();
        Assert.True(panel.activeSelf);
        Assert.Same(panel.transform, hot.HotButtonFacade.parent);
        // A size set after opening survives a second change, so the panel is not reopened within
        // one edit.
        hot.HotButtonFacade.sizeDelta = new Vector2(80, 40);
        hot.IncreaseActiveParam();
        Frame();
        Assert.Equal(new Vector2(80, 40), hot.HotButtonFacade.sizeDelta);

        // Clicking the control again closes the panel; the next edit reopens it and resets the
        // facade size to zero.
        Click(peep);
        Assert.False(panel.activeSelf);
        Click(peep);
        hot.DecreaseActiveParam();
        Frame();
        Assert.True(panel.activeSelf);
        Assert.Equal(Vector2.zero, hot.HotButtonFacade.sizeDelta);
    }

    [Fact]
    public void ButtonIsOffWhileAControlIsHotWhenRunning()
    {
        VentilatorLogic logic = Ventilator(RunMode.Standby);
        Button button = Make<Button>("Start");
        Make<InactiveButtonWhenHotControl>("Guard").buttonToDeactivate = button;
        ParamControl rate = Control("Rate");

        Click(rate);
        Assert.True(button.interactable);
        // In Standby a hot control leaves the button on; once Running the next frame turns it off,
        // and deselecting turns it back on.
        logic.RunModeActive = RunMode.Running;
        Frame();
        Assert.False(button.interactable);
        Click(rate);
        Frame();
        Assert.True(button.interactable);
    }

    [Fact]
    public void GenderIconsFollowTheModelsGender()
    {
        IPatientModel model = Ventilator().patientModel;
        // The model's gender is read as 0 or 1 and indexes the icon made for it.
        int gender = (int)model.GetCustomModeSettingFloat("gender");
        Sprite on = new Sprite();
        Image[] icons = new Image[2];
        for (int iconGender = 0; iconGender < 2; iconGender++)
        {
            GameObject go = Inactive("Gender" + iconGender);
            GenderIcon icon = go.AddComponent<GenderIcon>();
            icons[iconGender] = go.AddComponent<Image>();
            SetField(icon, "i_myGender", iconGender);
            SetField(icon, "img_Icon", icons[iconGender]);
            SetField(icon, "spr_on", on);
            go.SetActive(true);
        }
        Assert.Same(on, icons[gender].sprite);
        Assert.Null(icons[1 - gender].sprite);

        // No frame runs between SetGender and the checks, so model and icons change within the
        // call.
        Make<GetSetGender>("GenderButtons").SetGender(1 - gender);
        Assert.Equal(1 - gender, (int)model.GetCustomModeSettingFloat("gender"));
        Assert.Null(icons[gender].sprite);
        Assert.Same(on, icons[1 - gender].sprite);
    }

    [Fact]
    public void InfoTextShowsTheManeuverTimeAsAWholeNumber()
    {
        Ventilator();
        Text text = Make<Text>("ManeuverTime");
        TextMeshProUGUI tmp = Make<TextMeshProUGUI>("AltManeuverTime");
        foreach (Component shown in new Component[] { text, tmp })
            shown.gameObject.AddComponent<GetInfoValueForText>().paramId = InfoParameterID.T_PVMANEUVER;
        Frame();
        Assert.Equal("0", text.text);

        Logic.StartManeuver_InspHold();
        Run(3.5f);
        // The expected text is the current maneuver time with no decimals, which both Text and
        // TextMeshProUGUI must show after 3.5 s of inspiratory hold.
        string expected = Logic.GetInfo(InfoParameterID.T_PVMANEUVER).GetCurrentValueFloat().ToString("F0");
        Assert.NotEqual("0", expected);
        Assert.Equal(expected, text.text);
        Assert.Equal(expected, tmp.text);
    }
}
