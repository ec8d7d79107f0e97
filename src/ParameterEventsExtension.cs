/// <summary>
/// Tests ParameterEvents flags: contains is true when any tested flag is set.
/// </summary>
public static class ParameterEventsExtension
{
    public static bool contains(this ParameterEvents me, ParameterEvents test)
    {
        // Any overlap counts, so NONE never matches and _ANY matches VALUE.
        return (me & test) != 0;
    }
}
