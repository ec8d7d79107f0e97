using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds one translated text (Text or TextMeshPro) and its language key.
/// </summary>
public class TranslateRefHolder : MonoBehaviour
{
	public string id = "";
	public Text T;
	public TextMeshProUGUI TP;
	public bool b_enableBestFit;
}
