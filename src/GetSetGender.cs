using System;
using UnityEngine;

/// <summary>
/// Sets the patient's gender from a gender button and tells every GenderIcon.
/// </summary>
public class GetSetGender : MonoBehaviour
{
	#region Properties
	public static event Action<int> OnGenderChange;
	#endregion

	#region Methods
	/// <summary>
	/// Called by a gender button with 0 or 1. In standby the model keeps it as its start value too.
	/// </summary>
	public void SetGender(int gender)
	{
		VentilatorLogic.Instance.patientModel.setGender(gender, VentilatorLogic.Instance.RunModeActive == RunMode.Standby);
		OnGenderChange?.Invoke(gender);
	}
	#endregion
}
