/*
 * Exercises the ventilator backend's patient model and its IASV controller through xUnit facts
 * that run in a Unity test scene. Each fact first builds a ventilator, mostly in standby, and then
 * drives the model through the static helpers at the bottom. Model and Iasv are the same patient
 * model object seen through two interfaces, Setting reads edit values from the mode manager,
 * Breath starts a timed inspiration, and Select and Custom switch scenarios. Expected values are
 * parsed from the shipped scenario text with Line and Num. The table facts compare the
 * controller's enumerations with rows read directly from the native library.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using VentBackend;
using Xunit;

public class VentilationTests : TestScene
{
    [Fact]
    public void RunningVentilatorBreathesThePatientModel()
    {
        ParameterLogic sink = Ventilator().parameterLogic;
        float peep = Setting("PEEP"), pinsp = Setting("Pinsp"), maxVol = 0, inspCO2 = 0, expCO2 = 0, start = 0;
        int breaths = 0;
        bool wasInsp = false;
        // Counts rising edges of the inspiration flag and stops at the third start, or after 1000
        // frames of 0.02 s, which is 20 s of game time.
        for (int i = 0; i < 1000 && breaths < 3; i++)
        {
            EngineHost.RunFrame(0.02f);
            bool insp = (sink.LastFlags & VentilatorLogic.INSPIRATION_FLAG) != 0;
            // Airway pressure must be a square wave: PEEP plus Pinsp in every inspiratory frame
            // and PEEP otherwise.
            Assert.Equal(insp ? peep + pinsp : peep, sink.Paw);
            // start marks the beginning of the second breath, and the loop ends at the third, so
            // the final Time.time minus start is one breath cycle; a Rate of 12 should give 5 s.
            if (insp && !wasInsp && ++breaths == 2) start = Time.time;
            // Peak volume is sampled only during the second breath, so a partial first breath
            // cannot affect it.
            if (breaths == 2) maxVol = Mathf.Max(maxVol, sink.Volume);
            // Sampling stops at the frame where the third breath starts, so these hold the last
            // inspiratory and last expiratory CO2 of the second breath.
            if (breaths < 3) { if (insp) inspCO2 = sink.PCO2; else expCO2 = sink.PCO2; }
            wasInsp = insp;
        }
        Assert.Equal(60 / Setting("Rate"), Time.time - start, 0.001f);
        float[] last = sink.LastBreathModel;
        float vt = last[(int)mdl_outNum_full_set.MDL_O_VT], etCO2 = last[(int)mdl_outNum_full_set.MDL_O_PECO2];
        Assert.Equal(peep + pinsp, last[(int)mdl_outNum_full_set.MDL_O_PMAX]);
        // The inspiration timed from I:E fills the lung as far as the model's breath does.
        Assert.Equal(vt, maxVol, vt * 0.005f);
        // Tolerances are 0.5% of VT for volume and 2% of end-tidal CO2; inspired CO2 must stay
        // below 1% of end-tidal.
        Assert.Equal(etCO2, expCO2, etCO2 * 0.02f);
        Assert.True(inspCO2 < etCO2 * 0.01f, "end-inspiration CO2 " + inspCO2);
    }

    [Fact]
    public void PatientModelLoadsTheScenariosAndHandsTheirSettingsToTheVentilator()
    {
        Ventilator(RunMode.Standby);
        List<TextAsset> files = ShippedScenarios();
        // Names must match the shipped files' name= lines, in the same order.
        Assert.Equal(files.Select(f => Line(f.text, "name=")), Model.printScenarioNames());
        Assert.Equal(files.Count, Model.getNumberOfScenarios());
        string healthy = Select("Healthy");
        Assert.Equal(Num(healthy, "height="), Setting("Height"));
        Assert.Equal(Num(healthy, "mvsp="), Setting("Percent_MinVol"));

        string ards = Select("ARDS");
        // The chapter count is the number of lines in the file that begin with [chapter.
        Assert.Equal(ards.Split('\n').Count(l => l.StartsWith("[chapter")), Model.getChapterCount());
        Model.selectChapter(1);
        Assert.Equal(1, Model.getCurrentChapter());
        // Chapter resets take effect on the next breath; FiO2 is stored as a fraction and shown as
        // Oxygen in percent, hence the factor of 100.
        Breath(15);
        Assert.Equal(Num(ards, "reset PEEP "), Setting("PEEP"));
        Assert.Equal(100 * Num(ards, "reset FiO2 "), Setting("Oxygen"), 3);
    }

    [Fact]
    public void IasvControllerStartsThenControlsEachBreath()
    {
        Ventilator(RunMode.Standby);
        // From standby, start and the first inspiration both succeed and yield a positive rate and
        // pressure.
        Assert.True(Iasv.start());
        Assert.True(Iasv.beginInspiration());
        Assert.True(Iasv.getControl_Rate() > 0 && Iasv.getControl_Pinsp() > 0);
        // The new limit shows in the outputs only after the next inspiration.
        Iasv.setParam_Plimit(32);
        Assert.True(Iasv.beginInspiration());
        Assert.Equal(32, Iasv.getOutput(iasv_output.IASV_O_PINSP_LIMIT));
        Assert.True(Iasv.getControl_VTarget() > 0);
    }

    [Fact]
    public void IdealBodyWeightBranchesOnHeightAndOnGenderAbove128cm()
    {
        Ventilator(RunMode.Standby);
        // 70 cm gives 0.125 * 70 - 0.75 = 8.0 and 100 cm gives 15.44; at 128 cm both genders
        // agree, and at 170 cm they diverge, 66.3 against 61.8.
        Assert.Equal(0.125f * 70 - 0.75f, Model.calculateIBW(0, 70), 3);
        Assert.Equal(37f - 40.18f + 18.62f, Model.calculateIBW(0, 100), 3);
        Assert.Equal(Model.calculateIBW(0, 128), Model.calculateIBW(1, 128));
        Assert.Equal(66.3f, Model.calculateIBW(0, 170), 1);
        Assert.Equal(61.8f, Model.calculateIBW(1, 170), 1);
        // 70 inches is stored as 177.8 cm, and getIBW uses that height together with gender 1.
        Model.setHeight_inch(70, false);
        Model.setGender(1, false);
        Assert.Equal(70 * 2.54f, Model.GetCustomModeSettingFloat("height"), 3);
        Assert.Equal(Model.calculateIBW(1, 70 * 2.54f), Model.getIBW());
    }

    [Fact]
    public void BreathLengthIsTheCycleOfTheTotalRateAndZeroBelowOneHundredth()
    {
        Ventilator(RunMode.Standby);
        // Breath length in ms is 60000 divided by the rate, truncated, so 12 per minute gives 5000
        // ms and 0.01 gives 6,000,000 ms.
        Assert.Equal((int)(60000 / 12f), Breath(12));
        Assert.Equal((int)(60000 / 0.01f), Breath(0.01f));
        Assert.Equal(0, Breath(0.009f));
        // The default scenario reports no spontaneous cycle; after COPD is selected, a set rate of
        // 0 yields the spontaneous cycle alone.
        Assert.Equal(0, Model.pollSpontaneousRate());
        int spont = (int)(60000 / Num(Select("COPD"), "spontrate="));
        Assert.Equal(spont, Model.pollSpontaneousRate());
        Assert.Equal(spont, Breath(0));
    }

    [Fact]
    public void IntervalPicksTheManeuverByFlagPriority()
    {
        Ventilator(RunMode.Standby);
        IVentilatorParameters vp = (IVentilatorParameters)Model;
        // Only these two bits are named; the other flags in this fact are passed as raw bits, and
        // the assertions check only the resulting flow, pressure and volume.
        const uint insp = 1 << 12, vcv = 1 << 26;
        vp.Interval(1 << 13, 25, 0);
        Assert.True(vp.getFlow_ml_per_sec() > 0);
        vp.Interval(insp | 1 << 15 | 1 << 17, 25, 0);
        Assert.True(vp.getFlow_ml_per_sec() > 0 && vp.getPaw() == 25);
        // With the two extra bits, the flow stays 0 even though the volume-control bit and a flow
        // of 300 are given.
        vp.Interval(insp | vcv | 1 << 17 | 1 << 18, 25, 300);
        Assert.Equal(0, vp.getFlow_ml_per_sec());
        vp.Interval(insp | vcv, 25, 300);
        Assert.Equal(300, vp.getFlow_ml_per_sec());
        vp.Interval(vcv, 25, 300);
        Assert.Equal(25, vp.getPaw());
        Assert.True(vp.getVolume() > 0);
        // This flag alone brings the accumulated volume back to 0.
        vp.Interval(1 << 16, 25, 0);
        Assert.Equal(0, vp.getVolume());
    }

    [Fact]
    public void AutosetAppliesMvAndFio2Above0AndPeepFrom0()
    {
        Ventilator(RunMode.Standby);
        // Chapter A has no resets, B resets MV, FiO2 and PEEP to 0, and C sets MV to 150 and FiO2
        // to 0.45.
        Custom("name=Resets\n[chapter A]\n[chapter B]\nreset MV 0\nreset FiO2 0\nreset PEEP 0\n"
            + "[chapter C]\nreset MV 150\nreset FiO2 0.45\n");
        float mv = Setting("Percent_MinVol"), oxygen = Setting("Oxygen"), peep = Setting("PEEP");
        Breath(15);
        Assert.Equal(peep, Setting("PEEP"));
        Model.selectChapter(1);
        Breath(15);
        // In chapter B the zero MV and FiO2 are ignored, while the zero PEEP is applied.
        Assert.Equal(new[] { mv, oxygen, 0 }, new[] { Setting("Percent_MinVol"), Setting("Oxygen"), Setting("PEEP") });
        Model.selectChapter(2);
        Breath(15);
        // FiO2 0.45 appears as Oxygen 45.
        Assert.Equal(new[] { 150, 45f }, new[] { Setting("Percent_MinVol"), Setting("Oxygen") });
    }

    [Fact]
    public void ReselectingTheCurrentScenarioChangesNothing()
    {
        Ventilator(RunMode.Standby);
        int current = Model.getCurrentScenario();
        float compliance = Model.GetCustomModeSettingFloat("compliance");
        Model.CustomModeSettingsFloat("compliance", compliance + 10);
        // Reselecting the current scenario keeps the edited compliance; switching away and back
        // reloads the scenario's own value.
        Model.selectScenario(current);
        Assert.Equal(compliance + 10, Model.GetCustomModeSettingFloat("compliance"));
        Model.selectScenario(current + 1);
        Model.selectScenario(current);
        Assert.Equal(compliance, Model.GetCustomModeSettingFloat("compliance"));
    }

    [Fact]
    public void CustomScenarioLandsLastAndKeepsTheHeightSetInStandby()
    {
        Ventilator(RunMode.Standby);
        // The height set with true survives loading the custom scenario, while the one set with
        // false is replaced.
        Model.setHeight_cm(160, true);
        Model.setHeight_cm(150, false);
        Custom("name=Custom\nmvsp=140");
        Assert.Equal("Custom", Model.printScenarioNames().Last());
        Assert.Equal(Model.getNumberOfScenarios() - 1, Model.getCurrentScenario());
        Assert.Equal(140, Setting("Percent_MinVol"));
        Assert.Equal(160, Setting("Height"));
    }

    [Fact]
    public void IasvStartsOnlyFromIdleAndSleepInvalidatesOnlyFromRunning()
    {
        Ventilator(RunMode.Standby);
        // The rate read before the controller has ever run serves as the invalid marker.
        float invalid = Iasv.getControl_Rate();
        Assert.False(Iasv.beginInspiration());
        Assert.True(Iasv.start());
        // start succeeds only once; a second call fails.
        Assert.False(Iasv.start());
        Iasv.beginInspiration();
        float rate = Iasv.getControl_Rate();
        Assert.NotEqual(invalid, rate);
        // A new scenario takes a running controller back to starting, where sleep keeps the outputs.
        Model.selectScenario(Model.getCurrentScenario() + 1);
        Iasv.sleep();
        Assert.Equal(rate, Iasv.getControl_Rate());
        Assert.True(Iasv.start());
        Iasv.beginInspiration();
        // Sleeping a controller that has run an inspiration resets its rate to the invalid value.
        Iasv.sleep();
        Assert.Equal(invalid, Iasv.getControl_Rate());
    }

    [Fact]
    public void EachTableEnumerationYieldsTheNativeRows()
    {
        Ventilator(RunMode.Standby);
        float a = 0, b = 0, c = 0, d = 0;
        // a, b, c and d are shared out variables; each row lambda copies them into a new array
        // after every native call, and the shift arguments 2 and -3 go to both sides.
        Assert.Equal(Rows(i => itt_CO2threasholds(i, 2, ref a, ref b, ref c), () => new[] { a, b, c }),
            Iasv.GetEnum_Thresholds_CO2(2).ToList().Select(r => new[] { r.PPeak, r.High, r.Low }));
        Assert.Equal(Rows(i => itt_O2threasholds(i, -3, ref a, ref b, ref c, ref d), () => new[] { a, b, c, d }),
            Iasv.GetEnum_Thresholds_O2(-3).ToList().Select(r => new[] { r.Peep, r.High, r.Low, r.VeryLow }));
        Assert.Equal(Rows(i => itt_PEFIOS_inc(i, ref a, ref b), () => new[] { a, b }),
            Iasv.GetEnum_Previous_inc().ToList().Select(r => new[] { r.Peep, r.FiO2 }));
        Assert.Equal(Rows(i => itt_PEFIOS_dec(i, ref a, ref b), () => new[] { a, b }),
            Iasv.GetEnum_Previous_dec().ToList().Select(r => new[] { r.Peep, r.FiO2 }));
    }

    /// <summary>
    /// Every helper goes through VentilatorLogic.Instance on each call, so it follows whichever
    /// ventilator the fact created.
    /// </summary>
    private static IPatientModel Model => VentilatorLogic.Instance.patientModel;
    private static IIASVController Iasv => (IIASVController)Model;
    private static float Setting(string id) => VentilatorLogic.Instance.SingletonsModeManager.GetEditValueFloat(id, false);
    private static int Breath(float rate) => Model.beginInspiration(TriggerType.Time, false, rate, 5, 15, 30, 0.5f);
    /// <summary>
    /// Invariant culture makes a decimal point parse the same way under any locale.
    /// </summary>
    private static float Num(string text, string key) => float.Parse(Line(text, key), CultureInfo.InvariantCulture);

    private static string Line(string text, string key)
    {
        // Takes the text after the key on the first trimmed line that starts with it; First throws
        // if no line matches.
        return text.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith(key)).Substring(key.Length);
    }

    private static string Select(string file)
    {
        List<TextAsset> files = ShippedScenarios();
        // The index comes from the shipped file order; a missing name gives -1, and Single then
        // throws.
        Model.selectScenario(files.FindIndex(f => f.name == file));
        return files.Single(f => f.name == file).text;
    }

    private static void Custom(string text)
    {
        ((QuasavelAPI)Model).AddCustomScenario(text);
        ((QuasavelAPI)Model).SelectCustomScenario();
    }

    // The native rows read index by index until the library reports none.
    private static List<float[]> Rows(System.Func<int, short> call, System.Func<float[]> row)
    {
        List<float[]> rows = new List<float[]>();
        // Reads a row after each positive return and stops at the first return of zero or less, so
        // an empty table gives an empty list.
        for (int i = 0; call(i) > 0; i++) rows.Add(row());
        return rows;
    }

    /// <summary>
    /// Each entry point fills its ref outputs for row ix and returns a short that Rows checks for
    /// being positive.
    /// </summary>
    [DllImport("QuasavelLibrary")] static extern short itt_CO2threasholds(int ix, float shift, ref float ppeak, ref float high, ref float low);
    [DllImport("QuasavelLibrary")] static extern short itt_O2threasholds(int ix, float shift, ref float peep, ref float high, ref float low, ref float veryLow);
    [DllImport("QuasavelLibrary")] static extern short itt_PEFIOS_inc(int ix, ref float peep, ref float fio2);
    [DllImport("QuasavelLibrary")] static extern short itt_PEFIOS_dec(int ix, ref float peep, ref float fio2);
}
