/*
 * Shows an info parameter's value in a Text on the same object, or in a TextMeshProUGUI when there
 * is no Text. Start looks up the parameter by paramId, registers onParameterChanged and calls it
 * once with _ANY. OnDestroy unregisters. The handler rewrites the text only for events that
 * contain VALUE.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class GetInfoValueForText : MonoBehaviour
{
	#region PROPERTIES
	public InfoParameterID paramId;
	private Text textForOutPut;
	private TextMeshProUGUI altTextForOutPut;

	private InfoParameter m_Parameter = null;
	#endregion

	#region METHODS
	private void Start()
	{
		if (textForOutPut == null) { textForOutPut = gameObject.GetComponent<Text>(); }
		// The TextMeshProUGUI is looked up only when no Text exists, so a Text always wins.
		if (textForOutPut == null) { altTextForOutPut = gameObject.GetComponent<TextMeshProUGUI>(); }
		if (m_Parameter != null) { m_Parameter.removeEventHandler(onParameterChanged); }
		m_Parameter = VentilatorLogic.Instance.parameterLogic.GetInfo(paramId);
		m_Parameter.registerEventHandler(onParameterChanged);
		onParameterChanged(m_Parameter, ParameterEvents._ANY);
	}

	private void OnDestroy()
	{
		if(m_Parameter != null)
		{
			m_Parameter.removeEventHandler(onParameterChanged);
			m_Parameter = null;
		}
	}

	private void onParameterChanged(Parameter sender, ParameterEvents events)
	{
		if (events.contains(ParameterEvents.VALUE))
		{
			// This parameter is shown with no decimals, for example 12.6 is shown as '13'; others
			// use the parameter's own string form.
			if (paramId == InfoParameterID.T_PVMANEUVER)
			{
				if (textForOutPut) { textForOutPut.text = m_Parameter.GetCurrentValueFloat().ToString("F0"); }
				else if (altTextForOutPut) { altTextForOutPut.text = m_Parameter.GetCurrentValueFloat().ToString("F0"); }
			}
			else
			{
				if (textForOutPut) { textForOutPut.text = m_Parameter.GetCurrentValueString(); }
				else if (altTextForOutPut) { altTextForOutPut.text = m_Parameter.GetCurrentValueString(); }
			}
		}
	}
	#endregion
}
