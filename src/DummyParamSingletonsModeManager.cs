using System.Collections.Generic;
using System.Globalization;
using VentBackend;

/// <summary>
/// The ventilation settings by id, each with its edit value, limits, step and format. The quick
/// adjust controls step them; as the patient model's autoset it takes the patient's start values
/// and the settings a scenario resets.
/// </summary>
public class DummyParamSingletonsModeManager : IPatientModelAutoset
{
	#region Properties
	private class Setting
	{
		public float value, min, max, step;
		public string format;

		public Setting(float value, float min, float max, float step, string format)
		{
			this.value = value;
			this.min = min;
			this.max = max;
			this.step = step;
			this.format = format;
		}
	}

	private readonly Dictionary<string, Setting> dict_settings = new Dictionary<string, Setting>
	{
		{ "Rate", new Setting(15, 1, 80, 1, "F0") },
		{ "Pinsp", new Setting(15, 0, 60, 1, "F0") },
		{ "PEEP", new Setting(5, 0, 35, 1, "F0") },
		{ "Oxygen", new Setting(30, 21, 100, 1, "F0") },
		{ "I_E", new Setting(0.5f, 0.1f, 4, 0.1f, "F1") },
		{ "Percent_MinVol", new Setting(100, 25, 350, 5, "F0") },
		{ "Height", new Setting(175, 30, 250, 1, "F0") },
		{ "Gender", new Setting(0, 0, 1, 1, "F0") },
	};

	private int i_updateDepth;
	#endregion

	#region Methods
	public float GetEditValueFloat(string unity_ID, bool bIsVirtual)
	{
		return dict_settings[unity_ID].value;
	}

	public void Increase(ParamControl activeControl, ParamControl hotControl)
	{
		Step(activeControl.unity_ID, 1);
	}

	public void Decrease(ParamControl activeControl, ParamControl hotControl)
	{
		Step(activeControl.unity_ID, -1);
	}

	/// <summary>
	/// One step of the setting, kept within its limits; a change marks the hot parameter dirty.
	/// </summary>
	private void Step(string unity_ID, int direction)
	{
		Setting setting = dict_settings[unity_ID];
		float newValue = Clamp(setting, setting.value + direction * setting.step);
		if (!newValue.Equals(setting.value))
		{
			setting.value = newValue;
			GlobalVariables.HotParamIsDirty = true;
		}
	}

	public string ReturnNewValue(string unity_ID, bool bIsVirtual)
	{
		Setting setting = dict_settings[unity_ID];
		return setting.value.ToString(setting.format, CultureInfo.InvariantCulture);
	}

	public string ReturnNewDynamicMaxValue(string unity_ID, bool bIsVirtual)
	{
		Setting setting = dict_settings[unity_ID];
		return setting.max.ToString(setting.format, CultureInfo.InvariantCulture);
	}

	public string ReturnNewDynamicMinValue(string unity_ID, bool bIsVirtual)
	{
		Setting setting = dict_settings[unity_ID];
		return setting.min.ToString(setting.format, CultureInfo.InvariantCulture);
	}

	public float GetMaxValueFloatForSlider(string unity_ID, bool bIsVirtual)
	{
		return dict_settings[unity_ID].max;
	}

	public float GetMinValueFloatForSlider(string unity_ID, bool bIsVirtual)
	{
		return dict_settings[unity_ID].min;
	}

	private static float Clamp(Setting setting, float value)
	{
		// Rounded to the step's precision, so repeated steps of 0.1 do not drift.
		float rounded = (float)System.Math.Round(value, 3);
		return rounded < setting.min ? setting.min : rounded > setting.max ? setting.max : rounded;
	}

	void IPatientModelAutoset.setStartupParameters(int gender, float height_cm, float mvsp)
	{
		SetSetting("Gender", gender);
		SetSetting("Height", height_cm);
		SetSetting("Percent_MinVol", mvsp);
	}

	void IPatientModelAutoset.beginUpdate()
	{
		i_updateDepth++;
	}

	/// <summary>
	/// Only inside beginUpdate/endUpdate; an id this manager does not hold is ignored.
	/// </summary>
	void IPatientModelAutoset.setVentilationParameter(string id, float value)
	{
		if (i_updateDepth > 0)
			SetSetting(id, value);
	}

	void IPatientModelAutoset.endUpdate()
	{
		i_updateDepth--;
	}

	private void SetSetting(string unity_ID, float value)
	{
		if (dict_settings.TryGetValue(unity_ID, out Setting setting))
			setting.value = Clamp(setting, value);
	}
	#endregion
}
