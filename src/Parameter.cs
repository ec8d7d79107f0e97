using System.Globalization;

/// <summary>
/// A float value with its own string format; handlers registered on it hear of every change.
/// </summary>
public class Parameter
{
	public delegate void ParameterEventHandler(Parameter sender, ParameterEvents events);

	#region Properties
	private float f_value;
	private readonly string s_format;
	private event ParameterEventHandler onParameterEvent;
	#endregion

	#region Methods
	public Parameter(float value, string format)
	{
		f_value = value;
		s_format = format;
	}

	public void registerEventHandler(ParameterEventHandler handler)
	{
		onParameterEvent += handler;
	}

	public void removeEventHandler(ParameterEventHandler handler)
	{
		onParameterEvent -= handler;
	}

	public float GetCurrentValueFloat()
	{
		return f_value;
	}

	public string GetCurrentValueString()
	{
		return f_value.ToString(s_format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A new value raises VALUE; setting the same value again raises nothing.
	/// </summary>
	public void SetValue(float value)
	{
		if (value.Equals(f_value))
			return;
		f_value = value;
		onParameterEvent?.Invoke(this, ParameterEvents.VALUE);
	}
	#endregion
}
