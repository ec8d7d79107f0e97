/// <summary>
/// The parameter controls being edited, shared by the UI scripts.
/// </summary>
public static class GlobalVariables
{
	/// <summary>The control whose setting the quick-adjust controls change.</summary>
	public static ParamControl activeControl;
	/// <summary>The control shown as hot, with the quick-adjust controls open.</summary>
	public static ParamControl hotParamControl;
	/// <summary>Set by a confirm; the control finds itself here and confirms.</summary>
	public static ParamControl clickedParamControl;
	/// <summary>True once the hot control's setting changed and is not yet confirmed.</summary>
	public static bool HotParamIsDirty;
}
