// The example host: plays the engine's part for one scene. It builds the scene as the engine loads
// it (objects inactive, components added, serialized fields set, then activated), starts the
// ventilator as the start key would, runs 20 ms frames for the seconds given and prints each
// second what the model and the widgets show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VentBackend;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument gives the length in seconds. It is parsed with the invariant culture
        // so "7.5" reads the same on every locale. With no argument the run lasts 20 s, and text
        // that is not a number throws before anything is built.
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20;

        GameObject scene = new GameObject("Scene");
        // Scene stays inactive while its components are added and their fields set, so none of
        // them runs Awake or OnEnable before its references are in place. The SetActive(true)
        // further down then wakes them all at once.
        scene.SetActive(false);
        scene.AddComponent<ApplicationManager>();

        VentilatorLogic logic = scene.AddComponent<VentilatorLogic>();
        // Every .txt file in the Scenarios folder beside the program becomes a TextAsset named
        // after its file. Sorting by path fixes the order, which Directory.GetFiles does not
        // guarantee. A missing folder throws DirectoryNotFoundException.
        EngineHost.SetField(logic, "scenarios", Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Scenarios"), "*.txt")
            .OrderBy(f => f).Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToList());

        Text caption = Child<Text>(scene, "PressureCaption");
        ButtonRefHolder captionRef = caption.gameObject.AddComponent<ButtonRefHolder>();
        // Pairs the caption Text with a language id. The caption's text is read only after
        // activation, when the curve name is printed.
        captionRef.idTexts.Add(new IdText { id = "LM_LanguageID_Label_CurveCaptionPressure", T = caption });
        scene.AddComponent<LangScript>();

        HoldManager hold = scene.AddComponent<HoldManager>();
        Button inspHold = Child<Button>(scene, "InspHold");
        // The click is wired in code, so invoking onClick later acts as a press. The expiratory
        // hold button gets no listener.
        inspHold.onClick.AddListener(() => hold.StartHoldManeuver(1));
        EngineHost.SetField(hold, "btn_inspHold", inspHold);
        EngineHost.SetField(hold, "btn_expHold", Child<Button>(scene, "ExpHold"));
        EngineHost.SetField(hold, "btn_inspHold_active", Child<Button>(scene, "InspHoldActive"));
        EngineHost.SetField(hold, "btn_expHold_active", Child<Button>(scene, "ExpHoldActive"));
        EngineHost.SetField(hold, "btn_trendCursor", Child<Button>(scene, "TrendCursor"));
        Image fillBar = Child<Image>(scene, "FillBar");
        EngineHost.SetField(hold, "img_maneuverFillBar", fillBar);
        Text holdSeconds = Child<Text>(scene, "HoldSeconds");
        EngineHost.SetField(hold, "txt_secondsCount", holdSeconds);
        // The fill bar's object starts inactive. Each report prints whether it is active, together
        // with its fill amount.
        fillBar.gameObject.SetActive(false);
        EngineHost.SetField(hold, "go_fillBar", fillBar.gameObject);
        // These two objects are top-level rather than children of Scene, so they are active from
        // the moment they are created.
        EngineHost.SetField(hold, "go_clickBlockerRegular", new GameObject("ClickBlocker"));
        EngineHost.SetField(hold, "go_toolsContainer", new GameObject("Tools"));

        // The two sprites differ only by name, and the name is what the report prints. The icon
        // must have assigned a sprite by the first report, because a null sprite throws there.
        Sprite on = new Sprite { name = "on" }, off = new Sprite { name = "off" };
        GenderIcon maleIcon = Child<GenderIcon>(scene, "MaleIcon");
        Image maleImage = maleIcon.gameObject.AddComponent<Image>();
        EngineHost.SetField(maleIcon, "img_Icon", maleImage);
        EngineHost.SetField(maleIcon, "spr_on", on);
        EngineHost.SetField(maleIcon, "spr_off", off);

        Text maneuverTime = Child<Text>(scene, "ManeuverTime");
        maneuverTime.gameObject.AddComponent<GetInfoValueForText>().paramId = InfoParameterID.T_PVMANEUVER;

        // Awake and OnEnable of every behaviour under Scene run here. Start and Update first run
        // in the first frame of the loop.
        scene.SetActive(true);
        IPatientModel model = logic.patientModel;
        // Throws InvalidCastException unless the patient model also implements
        // IVentilatorParameters.
        IVentilatorParameters monitor = (IVentilatorParameters)model;
        Console.WriteLine("Scenario " + model.printScenarioNames()[model.getCurrentScenario()] + ", " + caption.text + " curve");

        logic.RunModeActive = RunMode.Running;
        // Frames last 20 ms, so 20 s gives 1000 frames and 7.5 s gives 375.
        int frames = Mathf.RoundToInt(seconds / 0.02f);
        for (int frame = 1; frame <= frames; frame++)
        {
            EngineHost.RunFrame(0.02f);
            // Frame 100 ends at 2.0 s, so the inspiratory hold starts after two seconds of
            // running.
            if (frame == 100)
            {
                Console.WriteLine("-- the inspiratory hold button is pressed");
                inspHold.onClick.Invoke();
            }
            // Every 50 frames is once per simulated second, and t is frame × 0.02 s; for example,
            // frame 150 prints t=3.
            if (frame % 50 == 0)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "t={0,3:F0} s  Paw {1,5:F1} cmH2O  Flow {2,6:F1} L/min  Volume {3,5:F0} ml | last breath VT {4,4:F0} ml, Ppeak {5,4:F1} cmH2O | hold bar {6} {7:F1} \"{8}\", maneuver time \"{9}\" | male icon {10}",
                    frame * 0.02f, monitor.getPaw(), monitor.getFlow(), monitor.getVolume(), monitor.getMeasured_Vte(), monitor.getPpeak(),
                    fillBar.gameObject.activeSelf ? "shown" : "hidden", fillBar.fillAmount, holdSeconds.text, maneuverTime.text, maleImage.sprite.name));
            }
        }
    }

    /// <summary>
    /// Creates a named child of parent and returns the component added to it. The new object is
    /// active itself, but under an inactive parent its behaviours wait to wake until the parent is
    /// activated.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}
