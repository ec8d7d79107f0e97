/// <summary>
/// A read-only value the simulator reports, named by its InfoParameterID.
/// </summary>
public class InfoParameter : Parameter
{
	public readonly InfoParameterID ID;

	public InfoParameter(InfoParameterID id, float value, string format) : base(value, format)
	{
		ID = id;
	}
}
