/// <summary>
/// Whether the ventilator ventilates the patient model.
/// </summary>
public enum RunMode
{
	Standby = 0,
	Running = 1,
}
