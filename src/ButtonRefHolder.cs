using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a button's id and the texts LangScript fills on it.
/// </summary>
public class ButtonRefHolder : MonoBehaviour
{
	public string unity_ID = "";
	public List<IdText> idTexts = new List<IdText>();
}
