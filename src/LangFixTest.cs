/*
 * Holds inspector lists of translation and button reference holders and an unassigned LangScript
 * field; Start does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class LangFixTest : MonoBehaviour
{

	LangScript sceneLangScript;
	public List<TranslateRefHolder> trs = new List<TranslateRefHolder>();
	public List<ButtonRefHolder> brs = new List<ButtonRefHolder>();

	void Start()
	{
	}

}
