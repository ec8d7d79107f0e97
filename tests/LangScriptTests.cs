/*
 * Tests LangScript, which fills the Text and TextMeshPro targets of ButtonRefHolder and
 * TranslateRefHolder components with translations looked up by id. Expected strings come from the
 * shipped language packet under streaming assets through Shipped, which resolves an id the way the
 * mapping file states it. The tests therefore follow any edit to those files. Lang builds each
 * LangScript on an inactive object, so its fields are set before Awake reads them on activation.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LangScriptTests : TestScene
{
    const string Pressure = "LM_LanguageID_Label_CurveCaptionPressure", Flow = "LM_LanguageID_Label_CurveCaptionFlow";

    static string Dir { get { return Path.Combine(Application.streamingAssetsPath, "Languages", "Software Language Packet"); } }

    /// <summary>
    /// Drops empty lines, so an index taken from the mapping counts only non-empty lines.
    /// </summary>
    static string[] EnglishLines()
    {
        return File.ReadAllLines(Path.Combine(Dir, "languages", "enGB.txt")).Where(l => l != "").ToArray();
    }

    /// <summary>
    /// Matches the trimmed mapping line on the key plus a space, so a key that is a prefix of a
    /// longer key is not taken. The first digits after "=" then index EnglishLines, and a trailing
    /// comment such as "// 2" is ignored.
    /// </summary>
    static string Shipped(string key)
    {
        string line = File.ReadLines(Path.Combine(Dir, "LanguageMapping.txt")).First(l => l.Trim().StartsWith(key + " "));
        return EnglishLines()[int.Parse(Regex.Match(line, @"=\s*(\d+)").Groups[1].Value)];
    }

    /// <summary>
    /// With a null mapping and texts, LangScript is expected to load the shipped files, as the
    /// first test shows. A null texts list becomes an empty one. The objects in ready are expected
    /// to be active once loading has run.
    /// </summary>
    static LangScript Lang(TextAsset mapping = null, List<TextAsset> texts = null, params GameObject[] ready)
    {
        GameObject go = Inactive("LangScript");
        LangScript lang = go.AddComponent<LangScript>();
        lang.LangMapping = mapping;
        lang.languageTexts = texts ?? new List<TextAsset>();
        lang.enableOnReady = ready;
        // Awake runs here, after every field above has been set.
        go.SetActive(true);
        return lang;
    }

    [Fact]
    public void AwakeFillsTheSceneFromTheShippedFiles()
    {
        Text buttonText = Make<Text>("ButtonText");
        buttonText.fontSize = 22;
        ButtonRefHolder button = Make<ButtonRefHolder>("Button");
        button.idTexts.Add(new IdText { id = Flow, T = buttonText });
        button.idTexts.Add(new IdText { id = Pressure, altT = Make<TextMeshProUGUI>("ButtonTmp") });
        TranslateRefHolder label = Make<TranslateRefHolder>("Label");
        label.id = Flow;
        label.T = Make<Text>("LabelText");
        label.T.resizeTextForBestFit = true;
        // This holder sits on an inactive object and is still expected to be filled.
        GameObject hidden = Inactive("Hidden");
        TranslateRefHolder tmpLabel = hidden.AddComponent<TranslateRefHolder>();
        tmpLabel.id = Pressure;
        tmpLabel.TP = Make<TextMeshProUGUI>("LabelTmp");
        GameObject ready = Inactive("Ready");

        Lang(null, null, ready);

        Assert.Equal(Shipped(Flow), buttonText.text);
        // A plain Text on a button is expected to get best fit, with its earlier font size of 22
        // as the largest size.
        Assert.True(buttonText.resizeTextForBestFit);
        Assert.Equal(22, buttonText.resizeTextMaxSize);
        Assert.Equal(Shipped(Pressure), button.idTexts[1].altT.text);
        Assert.Equal(Shipped(Flow), label.T.text);
        // This TranslateRefHolder's Text ends with best fit off although it was on before. The
        // holder filled by FillNewText later keeps it on.
        Assert.False(label.T.resizeTextForBestFit);
        Assert.Equal(Shipped(Pressure), tmpLabel.TP.text);
        Assert.True(ready.activeSelf);
    }

    [Fact]
    public void ShippedFilesNameEveryCurveAndModeAndMissingIdsAreMarked()
    {
        LangScript lang = Lang();
        string[] curves = { "Paw", "Flow", "Volume", "PCO2", "FCO2", "Pes", "Ptranspulm", "dV" };
        string[] modes = { "APVcmv", "APVsimv", "(S)CMV", "SIMV", "PCV+", "PSIMV+", "SPONT", "DuoPAP", "APRV", "ASV", "NIV", "NIV-ST", "HiFlowO2", "INTELLiVENT - ASV" };

        List<string> names = curves.Select(lang.GetCurveNameTranslation).Concat(modes.Select(lang.GetModeNameTranslation)).ToList();

        Assert.DoesNotContain(names, n => n.StartsWith("MISSING ID"));
        Assert.Equal(names.Count, names.Distinct().Count());
        Assert.Equal(Shipped(Pressure), lang.GetCurveNameTranslation("Paw"));
        Assert.Equal("MISSING ID nope", lang.GetTranslatedText("nope"));
        Assert.StartsWith("MISSING ID", lang.GetModeNameTranslation("nope"));
    }

    [Fact]
    public void LangChangedLoadsTheStoredLanguage()
    {
        // Builds a language named xx from the English lines, each prefixed with "xx ", so its
        // expected texts derive from Shipped.
        TextAsset xx = new TextAsset(string.Join("\r\n", EnglishLines().Select(l => "xx " + l))) { name = "xx" };
        TranslateRefHolder label = Make<TranslateRefHolder>("Label");
        label.id = Pressure;
        label.TP = Make<TextMeshProUGUI>("Tmp");
        LangScript lang = Lang(null, new List<TextAsset> { xx });

        // LangChanged reads the stored code and switches to the text asset of that name. It
        // refills existing holders and changes later lookups.
        PlayerPrefs.SetString("langCode", "xx");
        lang.LangChanged();

        Assert.Equal("xx " + Shipped(Pressure), label.TP.text);
        Assert.Equal("xx " + Shipped(Flow), lang.GetCurveNameTranslation("Flow"));
    }

    [Fact]
    public void FillNewTextFillsHoldersMadeAfterTheLoad()
    {
        LangScript lang = Lang();
        ButtonRefHolder button = Make<ButtonRefHolder>("Button");
        button.idTexts.Add(new IdText { id = Flow, altT = Make<TextMeshProUGUI>("Tmp") });
        // An entry with an unknown id and no target must be passed over without throwing.
        button.idTexts.Add(new IdText { id = "nope" });
        TranslateRefHolder label = Make<TranslateRefHolder>("Label");
        label.id = Pressure;
        label.T = Make<Text>("Text");

        lang.FillNewText(new[] { button }, new[] { label });

        Assert.Equal(Shipped(Flow), button.idTexts[0].altT.text);
        Assert.Equal(Shipped(Pressure), label.T.text);
        Assert.True(label.T.resizeTextForBestFit);
    }

    [Fact]
    public void SceneTwoSharesOneDictionary()
    {
        LangScript first = Lang();
        LangScript second = Lang();

        // After scene 1 each instance keeps its own dictionary. After scene 2 both hold the same
        // one, and it is still filled.
        SceneManager.LoadScene(1);
        Assert.NotSame(first.finalLangDict, second.finalLangDict);

        SceneManager.LoadScene(2);
        Assert.Same(first.finalLangDict, second.finalLangDict);
        Assert.Equal(Shipped(Flow), second.GetTranslatedText(Flow));
    }

    [Fact]
    public void MappingAndLanguageFileRules()
    {
        TextAsset mapping = new TextAsset("enum TLanguageID {\r\n\tA = 1, // 2\r\n\r\n\tB = 0,\r\n\tC = 3,\r\n};");
        TextAsset english = new TextAsset("zero\r\n\r\none cmH20\r\ntwo\r\n") { name = "enGB" };

        LangScript lang = Lang(mapping, new List<TextAsset> { english });

        // A takes line 1 (not 2), counted without the empty line, with the unit mended.
        Assert.Equal("one cmH2O", lang.GetTranslatedText("A"));
        Assert.Equal("zero", lang.GetTranslatedText("B"));
        // Line 3 is past the three non-empty lines.
        Assert.False(lang.finalLangDict.ContainsKey("C"));
    }
}
