/// <summary>
/// Ids of the read-only info parameters ParameterLogic keeps.
/// </summary>
public enum InfoParameterID
{
	/// <summary>Seconds the running hold maneuver has lasted, 0 when none runs.</summary>
	T_PVMANEUVER = 0,
}
