/*
 * Loads a language's UI strings and writes them into text components in the scene. An index-to-key
 * map is parsed from a mapping text, and a language file chosen by code is split into non-empty
 * lines; line i becomes the translation for the key mapped to index i in finalLangDict.
 * CallLangStart builds the map before matching the lines, and matching then enables the
 * enableOnReady objects and refills every ButtonRefHolder and TranslateRefHolder found. The chosen
 * code is kept in PlayerPrefs under langCode, and lookups by id, curve name or mode name all go
 * through GetTranslatedText.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class LangScript : MonoBehaviour
{
	public GameObject[] enableOnReady;
	/// <summary>
	/// Maps a line index in the language file to a translation key. It is never cleared, so entries
	/// from earlier loads stay until a new mapping overwrites the same index.
	/// </summary>
	Dictionary<int, string> iToSLangKeys = new Dictionary<int, string>();
    public string langFileName = "enGB";

    /// <summary>
    /// When this is null, the mapping is read from StreamingAssets instead.
    /// </summary>
    public TextAsset LangMapping;
	public TextAsset LangMapping_C3;
	public TextAsset LangMapping_C6;

    [SerializeField]
    public List<TextAsset> languageTexts;  

	public List<TranslateRefHolder> _AllTranslationRefs = new List<TranslateRefHolder>();
	/// <summary>
	/// Maps a translation key to its display text. It is rebuilt on every load, and after scene 2
	/// loads it may be the same instance as another LangScript's.
	/// </summary>
	public Dictionary<string, string> finalLangDict = new Dictionary<string, string>();
	ButtonRefHolder[] _AllButtonRefs;


    private void Awake()
	{
		// A stored code wins; otherwise the default langFileName is stored first, so later
		// LangChanged calls read the same code.
		if (PlayerPrefs.HasKey("langCode"))
		{
			string langCode = PlayerPrefs.GetString("langCode");
            CallLangStart(langCode);
        }
		else
		{
			PlayerPrefs.SetString("langCode", langFileName);
            CallLangStart(PlayerPrefs.GetString("langCode", langFileName));
        }

        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }
    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        // When the scene with build index 2 loads, this component takes the dictionary of the
        // first other LangScript found, sharing that instance in place of its own.
        if (arg0.buildIndex.Equals(2))
        {
            List<LangScript> allLangScripts = new List<LangScript>(FindObjectsOfType<LangScript>());
            allLangScripts.Remove(this);
            if (allLangScripts.Count > 0)
            {
                finalLangDict = allLangScripts[0].finalLangDict;                
            }
        }
    }

    private void Instance_OnLanguageChanged(String obj)
	{
		LangChanged();
	}
	
	/// <summary>
	/// The download waits below use this; each wait step creates a fresh enumerator and advances it
	/// only to its first yield.
	/// </summary>
	IEnumerable Thread()
	{
		yield return null;

		yield return new System.TimeSpan(2000);
	}

	public void LangChanged()
	{
		string langCode = PlayerPrefs.GetString("langCode");
		CallLangStart(langCode);
	}

	/// <summary>
	/// The order matters, because the index map must exist before the lines are matched to keys.
	/// </summary>
	public void CallLangStart(string langCode)
	{
        MakeIntToLangKeysDict(langCode);
        MakeLangStringsFromFile(langCode);
    }

	public void FindButtonRefs()
	{
		_AllButtonRefs = FindObjectsOfType(typeof(ButtonRefHolder)) as ButtonRefHolder[];
	}

	public void AddAndFillButtonRef(ButtonRefHolder br)
	{
		List<ButtonRefHolder> trHolders = new List<ButtonRefHolder>();
		trHolders.AddRange(_AllButtonRefs);
		if (!trHolders.Contains(br))
		{
			trHolders.Add(br);
		}
		// T takes precedence over altT, and ids missing from finalLangDict leave the text as it
		// is.
		foreach (IdText idText in br.idTexts)
		{
			if (finalLangDict.ContainsKey(idText.id))
			{
				if (idText.T)
				{
					idText.T.text = finalLangDict[idText.id];
				}
				else if (idText.altT)
				{
					idText.altT.text = finalLangDict[idText.id];
				}
			}
		}
	}

	/// <summary>
	/// An unknown id is logged and returns a visible placeholder rather than throwing.
	/// </summary>
	public string GetTranslatedText(string id)
	{
		if (finalLangDict.ContainsKey(id))
		{
			return finalLangDict[id];
		}		
		else
		{
			Debug.LogError("MISSING ID " + id);
            return "MISSING ID " + id;
        }
	}


	public void FillText()
	{
		// FindObjectsOfType returns only active objects, so buttons on inactive objects are
		// skipped here, while the TranslateRefHolder pass below uses
		// Resources.FindObjectsOfTypeAll, which also finds inactive ones.
		_AllButtonRefs = FindObjectsOfType(typeof(ButtonRefHolder)) as ButtonRefHolder[];
		foreach (ButtonRefHolder ButtonRefHolder in _AllButtonRefs)
		{
			foreach (IdText idText in ButtonRefHolder.idTexts)
			{
				if (finalLangDict.ContainsKey(idText.id))
				{
					//Some buttons do not exist on all language files
					if (idText.T)
					{
						idText.T.text = finalLangDict[idText.id];
						// Best fit, with the current font size as its maximum, lets long
						// translations shrink but never grow past the designed size.
						int storedSize = idText.T.fontSize;
						idText.T.resizeTextForBestFit = true;
						idText.T.resizeTextMaxSize = storedSize;
					}
					else if (idText.altT)
					{
						idText.altT.text = finalLangDict[idText.id];
					}
				}
			}
		}

        _AllTranslationRefs.Clear();
        _AllTranslationRefs.AddRange(Resources.FindObjectsOfTypeAll<TranslateRefHolder>());

        foreach (TranslateRefHolder translationRef in _AllTranslationRefs)
		{
			if (translationRef == null)
			{
				Debug.LogWarning("TRH should not be null");
				continue;
			}
			if (finalLangDict.ContainsKey(translationRef.id))
			{
				if (translationRef.T != null)
				{
					translationRef.T.text = finalLangDict[translationRef.id];
					int storedSize = translationRef.T.fontSize;
					// Here best fit follows each holder's b_enableBestFit flag rather than always
					// being switched on.
					translationRef.T.resizeTextForBestFit = translationRef.b_enableBestFit;
					translationRef.T.resizeTextMaxSize = storedSize;
				}
				else if (translationRef.TP)
				{
					translationRef.TP.text = finalLangDict[translationRef.id];
				}
			}
		}
	}

	/// <summary>
	/// Does the same filling as FillText for arrays the caller supplies, with best fit always on;
	/// when T is missing, altT or TP is written without a check.
	/// </summary>
	public void FillNewText(ButtonRefHolder[] brholders, TranslateRefHolder[] trholders)
	{
		if (brholders != null)
		{
			foreach (ButtonRefHolder ButtonRefHolder in brholders)
			{
				foreach (IdText idText in ButtonRefHolder.idTexts)
				{
					if (finalLangDict.ContainsKey(idText.id))
					{
						if (idText.T)
						{
							idText.T.text = finalLangDict[idText.id];
							int storedSize = idText.T.fontSize;
							idText.T.resizeTextForBestFit = true;
							idText.T.resizeTextMaxSize = storedSize;
						}
						else
						{
							idText.altT.text = finalLangDict[idText.id];
						}
					}
				}
			}
		}

		if (trholders != null)
		{
			foreach (TranslateRefHolder translationRef in trholders)
			{
				if (finalLangDict.ContainsKey(translationRef.id))
				{
					if (translationRef.T)
					{
						translationRef.T.text = finalLangDict[translationRef.id];
						int storedSize = translationRef.T.fontSize;
						translationRef.T.resizeTextForBestFit = true;
						translationRef.T.resizeTextMaxSize = storedSize;
					}
					else
					{
						translationRef.TP.text = finalLangDict[translationRef.id];
					}
				}
			}
		}
	}

	private void MakeIntToLangKeysDict(string langCode = "")
	{

        string dataString = "";

        if (LangMapping==null)
        {
            WWW www = new WWW("file:///" + Application.streamingAssetsPath + "/Languages/Software Language Packet/LanguageMapping.txt");

            while (!www.isDone)
                Thread().GetEnumerator().MoveNext();

            if (www.isDone)
            {
                if (www.error != null)
                {
                    Debug.Log("vn.error " + www.error);
                }
                dataString = www.text;
            }

        }
        else
        {
            dataString = LangMapping.text;          


        }       


        //file begining = "enum TLanguageID {\r";
        //file end = ");\n};";
        string[] split1 = Regex.Split(dataString, "enum TLanguageID {\\r");
        // Keeps the text between the enum header and the closing line, and needs the header to be
        // present for split1[1] to exist. Example: a body line "LM_Foo = 12," yields key LM_Foo
        // and index 12.
        string[] split2 = Regex.Split(split1[1], "\n};");
        string[] lines = Regex.Split(split2[0], "\r?\n"); // a blank line of a CRLF file is empty, not "\r"
        for (int l = 0; l < lines.Length; l++)
        {
            if (lines[l] != null && lines[l] != "")
            {
                // Left of '=' is the key and right of it the index. The first integer among the
                // digit runs is used, so in " 12, // 3" only 12 counts.
                string[] keyAndValue = lines[l].Split('=');
                //element 1 is always the key | element 2 is always the value
                int lineNumber = -1;
                if (keyAndValue[0] != null && keyAndValue[0] != "")
                {
                    keyAndValue[0] = keyAndValue[0].Trim();

                    //parse int out of string
                    if (keyAndValue[1] != null && keyAndValue[1] != "")
                    {
                        bool foundOne = false;
                        string[] numStrings = Regex.Split(keyAndValue[1], @"\D+");
                        foreach (string val in numStrings)
                        {
                            if (int.TryParse(val, out lineNumber))
                            {
                                if (!foundOne)
                                {
                                    iToSLangKeys[lineNumber] = keyAndValue[0];
                                    foundOne = true;
                                }
                            }
                        }
                    }
                }
            }
        }
	}

	private void MakeLangStringsFromFile(string langFileCode)
	{
        string dataStr = "";

        if (languageTexts!= null && languageTexts.Count > 0)
        {
            foreach (TextAsset ta in languageTexts)
            {
                // If several assets share the code's name, the last one wins; with no match
                // dataStr stays empty and every key is logged as missed.
                if (ta.name == langFileCode)
                {
                    dataStr = ta.text;
                }
            }
        }
        else
        {
            WWW www = new WWW("file:///" + Application.streamingAssetsPath + "/Languages/Software Language Packet/languages/" + langFileCode + ".txt");
            while (!www.isDone)
                Thread().GetEnumerator().MoveNext();

            if (www.isDone)
            {
                if (www.error != null)
                {
                    Debug.Log("vn.error " + www.error);
                }
                dataStr = www.text;
            }
        }		

        // All square brackets are removed from the whole text before it is split.
        dataStr = dataStr.Replace("[", "");
        dataStr = dataStr.Replace("]", "");

        // Empty lines are dropped, so indices count only non-empty lines, and a CRLF pair adds no
        // extra entry.
        string[] lines = dataStr.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        //convert \n to new lines in file
        for (int l = 0; l < lines.Length; l++)
        {
            // A backslash followed by n in the file becomes a real newline.
            lines[l] = lines[l].Replace("\\n", "\n");
        }
        // The dictionary is cleared before matching, so a key whose index is out of range
        // disappears rather than keeping the previous language's text.
        finalLangDict.Clear();
        MatchKeysMakeNewDict(lines);        
	}

	private void MatchKeysMakeNewDict(string[] lines)
	{
		List<string> restoredList = new List<string>();
		restoredList.AddRange(lines);
		// When the map contains this key, an empty entry is inserted at index 1670, which shifts
		// every later line up by one index before matching.
		if (iToSLangKeys.ContainsValue("LM_LanguageID_Label_SymbolBlank"))
		{
			restoredList.Insert(1670, "");
		}
		lines = restoredList.ToArray();

		// Example: a map of {3: LM_Foo} with lines [a, b, c, d] gives finalLangDict[LM_Foo] = d.
		foreach (int i in iToSLangKeys.Keys)
		{
			if (i < lines.Length)
			{
				//Language fix cmH20 wrong version.
				if (lines[i].Contains("cmH20"))
				{
					lines[i] = lines[i].Replace("cmH20", "cmH2O");
				}
				finalLangDict[iToSLangKeys[i]] = lines[i];
			}
			else
			{
				Debug.Log("Missed translation value " + iToSLangKeys[i] + " for line " + i);
			}
		}

		if (enableOnReady != null)
		{
			foreach (GameObject go in enableOnReady)
			{
				go.SetActive(true);
			}
		}
        // The refresh runs after the enableOnReady objects are enabled, so button holders that
        // have just become active are found too.
        FindButtonRefs();
		FillText();

	}

    public string GetCurveNameTranslation(string curveDisplayName)
    {
        string curveLangKey = "";
        // Maps a curve display name to its key; any other name leaves the key empty, and that
        // empty key is looked up as it is.
        switch (curveDisplayName)
        {
            case "Paw":
                curveLangKey = "LM_LanguageID_Label_CurveCaptionPressure";
                break;
            case "Flow":
                curveLangKey = "LM_LanguageID_Label_CurveCaptionFlow";
                break;
            case "Volume":
                curveLangKey = "LM_LanguageID_Label_CurveCaptionVolume";
                break;
            case "PCO2":
                curveLangKey = "LM_LanguageID_Label_CurveCaptionPCO2";
                break;
            case "FCO2":
                curveLangKey = "LM_LanguageID_Label_CurveCaptionFCO2";
                break;
            case "Pes":
                curveLangKey = "LM_LanguageID_Label_Paux";
                break;
            case "Ptranspulm":
                curveLangKey = "LM_LanguageID_Label_Ptranspulm";
                break;
            case "dV":
                curveLangKey = "LM_LanguageID_Label_deltaV";
                break;
        }
        return GetTranslatedText(curveLangKey);
    }

    public string GetModeNameTranslation(string modeName)
    {
        string modeLangKey = "";
        // Uses the same scheme as the curve names, this time for mode names.
        switch (modeName)
        {
            case "APVcmv":
                modeLangKey = "LM_LanguageID_Label_ModeAPVCMV";
                break;
            case "APVsimv":
                modeLangKey = "LM_LanguageID_Label_ModeAPVSIMV";
                break;
            case "(S)CMV":
                modeLangKey = "LM_LanguageID_Label_ModeSCMV";
                break;
            case "SIMV":
                modeLangKey = "LM_LanguageID_Label_ModeSIMV";
                break;
            case "PCV+":
                modeLangKey = "LM_LanguageID_Label_ModePCV";
                break;
            case "PSIMV+":
                modeLangKey = "LM_LanguageID_Label_ModeFSIMPV";
                break;
            case "SPONT":
                modeLangKey = "LM_LanguageID_Label_ModePSVSpont";
                break;
            case "DuoPAP":
                modeLangKey = "LM_LanguageID_Label_ModeDuoPAP";
                break;
            case "APRV":
                modeLangKey = "LM_LanguageID_Label_ModeAPRV";
                break;
            case "ASV":
                modeLangKey = "LM_LanguageID_Label_ModeASV";
                break;
            case "NIV":
                modeLangKey = "LM_LanguageID_Label_ModeNIV";
                break;
            case "NIV-ST":
                modeLangKey = "LM_LanguageID_Label_ModeNIVST";
                break;
            case "HiFlowO2":
                modeLangKey = "LM_LanguageID_Label_ModeHighFlowO2";
                break;
            case "INTELLiVENT - ASV":
                modeLangKey = "LM_LanguageID_Label_INTELLiVENT_ASV";
                break;
        }
        return GetTranslatedText(modeLangKey);
    }
}
