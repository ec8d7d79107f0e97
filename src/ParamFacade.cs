/// <summary>
/// What a trend chart shows of one parameter: its label (empty when not shown) and its unit.
/// </summary>
public class ParamFacade
{
    public string Label = "";
    public string Unit = "";
}
