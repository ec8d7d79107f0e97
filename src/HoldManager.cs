using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HoldManager : MonoBehaviour
{
	#region Params
	[SerializeField]
	Button btn_inspHold;
	[SerializeField]
	Button btn_expHold;
	[SerializeField]
	Button btn_inspHold_active;
	[SerializeField]
	Button btn_expHold_active;
	[SerializeField]
	Button btn_trendCursor;

	[SerializeField]
	Image img_maneuverFillBar;
	[SerializeField]
	Text txt_secondsCount;
	[SerializeField]
	GameObject go_fillBar;
	[SerializeField]
	GameObject go_clickBlockerRegular;
	[SerializeField]
	GameObject go_toolsContainer;

	#endregion

	#region Properties
	private Coroutine cor_holdManeuver;
	private bool b_isManeuverRunning = false;
	private bool b_cancel = false;
	private bool b_stopMissed = false;
	private int maneuverID;

	private float f_timer = 1;
	#endregion

	#region Methods
	// Use this for initialization
	private void Start()
	{
		txt_secondsCount.text = "";
		img_maneuverFillBar.fillAmount = 0f;
		EventSystemExtension.StartInspHold.AddListener(OnStartHoldManeuver);
		EventSystemExtension.StartExpHold.AddListener(OnStartHoldManeuver);
		EventSystemExtension.EndInspHold.AddListener(OnStopHoldManeuver);
		EventSystemExtension.EndExpHold.AddListener(OnStopHoldManeuver);
	}

	private void OnDestroy()
	{
		EventSystemExtension.StartInspHold.RemoveListener(OnStartHoldManeuver);
		EventSystemExtension.StartExpHold.RemoveListener(OnStartHoldManeuver);
		EventSystemExtension.EndInspHold.RemoveListener(OnStopHoldManeuver);
		EventSystemExtension.EndExpHold.RemoveListener(OnStopHoldManeuver);
	}



	/// <summary>
	/// Triggered by the Buttons in the Insp- and Exp-Hold-Containers
	/// </summary>
	/// <param name="maneuver"></param>
	public void StartHoldManeuver(int maneuver)
	{
		maneuverID = maneuver;
		btn_inspHold.gameObject.SetActive(false);
		btn_expHold.gameObject.SetActive(false);
		btn_inspHold_active.gameObject.SetActive(true);
		btn_expHold_active.gameObject.SetActive(true);
		btn_inspHold_active.interactable = false;
		btn_expHold_active.interactable = false;

		// 1 is the inspiratory hold and 2 the expiratory hold; any other value starts no maneuver.
		if (maneuverID.Equals(1))
			VentilatorLogic.Instance.parameterLogic.StartManeuver_InspHold();
		else if (maneuverID.Equals(2))
			VentilatorLogic.Instance.parameterLogic.StartManeuver_ExpHold();
	}



	/// <summary>
	/// Listener for the custom event "EventSystemExtension.startInspHold"
	/// </summary>
	private void OnStartHoldManeuver()
	{
		// Guards against a second start event while a maneuver is running, because both start
		// events share this handler.
		if (!b_isManeuverRunning)
		{
			img_maneuverFillBar.fillAmount = 0f;
			go_fillBar.SetActive(true);
			if (cor_holdManeuver != null) { StopCoroutine(cor_holdManeuver); }
			cor_holdManeuver = StartCoroutine(HoldManeuverCoroutine());
			b_isManeuverRunning = true;

			if (maneuverID.Equals(1))
				btn_inspHold_active.interactable = true;
			else
				btn_expHold_active.interactable = true;

		}
	}



	/// <summary>
	/// Called by the "quick click" on the insp/exp-hold buttons
	/// </summary>
	public void CancelHoldManeuver()
	{
		VentilatorLogic.Instance.parameterLogic.CancelManeuver();
		b_cancel = true;
	}



	/// <summary>
	/// Listener for the custom event "EventSystemExtension.stopInspHold", which can either be a precondition to a "timeout" or triggered my metaflow
	/// </summary>
	public void OnStopHoldManeuver()
	{
		// Ignores stop events unless the user cancelled or f_timer is above 2.5, i.e. at least two
		// ticks of the coroutine have run; an earlier stop event is kept and applied when the
		// coroutine ends.
		if (b_cancel || f_timer > 2.5f)
		{
			if (cor_holdManeuver != null) { StopCoroutine(cor_holdManeuver); }
			go_fillBar.SetActive(false);
			btn_inspHold.gameObject.SetActive(true);
			btn_expHold.gameObject.SetActive(true);
			btn_inspHold_active.gameObject.SetActive(false);
			btn_expHold_active.gameObject.SetActive(false);
			btn_trendCursor.onClick.Invoke();
			go_clickBlockerRegular.SetActive(false);
			go_toolsContainer.gameObject.SetActive(false);
			txt_secondsCount.text = "";
			b_isManeuverRunning = false;
			b_cancel = false;
			b_stopMissed = false;
			// Resets the counter to its start value for the next maneuver.
			f_timer = 1;
		}
		else if (b_isManeuverRunning)
		{
			b_stopMissed = true;
		}
	}

	/// <summary>
	/// Count up to 11 seconds, simultaneously updating fill-bar and seconds-text
	/// </summary>
	/// <returns></returns>
	private IEnumerator HoldManeuverCoroutine()
	{
		float fillAmount = 0f;
		// f_timer goes 1 to 10 in one-second ticks, so about ten ticks fill the bar from 0 to 1.0
		// in 0.1 steps while the text shows 1 to 10.
		while (f_timer < 11)
		{
			// Scaled time, so the countdown stops while timeScale is 0.
			yield return new WaitForSeconds(1.0f);
			fillAmount += 0.1f;
			img_maneuverFillBar.fillAmount = fillAmount;
			txt_secondsCount.text = f_timer.ToString();
			f_timer++;

			yield return null;            // waiting for next frame
		}
		if (b_stopMissed) { OnStopHoldManeuver(); }
		yield return null;
	}
	#endregion
}
