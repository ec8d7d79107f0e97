/*
 * Highlights an icon when its configured gender number matches the current gender. OnEnable
 * subscribes once to GetSetGender.OnGenderChange and shows the gender read from the patient model,
 * and OnDestroy unsubscribes. SwitchStatus either swaps sprites or changes colour and scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenderIcon : MonoBehaviour
{
	#region Params
	[SerializeField]
	int i_myGender;
	[SerializeField]
	Image img_Icon;
	[SerializeField]
	Sprite spr_off;
	[SerializeField]
	Sprite spr_on;

	//New Variation:
	[SerializeField]
	bool b_SwitchColorAndSize = false;
	[SerializeField]
	Color col_default = Color.white;
	[SerializeField]
	Color col_selected = Color.white;
	/// <summary>
	/// Both default to zero, so they need inspector values when b_SwitchColorAndSize is on, or the
	/// icon is scaled to nothing.
	/// </summary>
	[SerializeField]
	Vector3 v3_origSize = Vector3.zero, v3_scaledUp = Vector3.zero;
	#endregion



	#region Properties
	private bool b_hasSubscribed = false;
	#endregion



	#region Methods
	private void OnEnable()
	{
		// The flag keeps repeated enable and disable cycles from adding the handler more than
		// once.
		if (!b_hasSubscribed)
		{
			GetSetGender.OnGenderChange += UpdateGender;
			b_hasSubscribed = true;
		}

		// The stored float is truncated to int, so a value of 1.0 selects the icon whose
		// i_myGender is 1.
		UpdateGender((int)VentilatorLogic.Instance.patientModel.GetCustomModeSettingFloat("gender"));
	}


	/// <summary>
	/// Update the highlited status of the gender icon
	/// </summary>
	/// <param name="gender"></param>
	public void UpdateGender(int gender)
	{
		if (i_myGender.Equals(gender))
			SwitchStatus(true);
		else
			SwitchStatus(false);
	}


	private void OnDestroy()
	{
		if (b_hasSubscribed)
		{
			GetSetGender.OnGenderChange -= UpdateGender;
		}
	}


	/// <summary>
	/// Switch between highlighted and non-highlighted icon
	/// </summary>
	/// <param name="on"></param>
	public void SwitchStatus(bool on)
	{
		if (b_SwitchColorAndSize)
		{
			if (on)
			{
				img_Icon.color = col_selected;
				transform.localScale = v3_scaledUp;
			}
			else
			{
				img_Icon.color = col_default;
				transform.localScale = v3_origSize;
			}
		}
		else
		{
			if (on)
				img_Icon.sprite = spr_on;
			else
				img_Icon.sprite = spr_off;
		}
	}
	#endregion
}
