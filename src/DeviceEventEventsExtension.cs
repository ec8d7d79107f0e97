/// <summary>
/// Tests whether a DeviceEventEvents flags value shares at least one set bit with another.
/// </summary>
public static class DeviceEventEventsExtension
{
    public static bool contains(this DeviceEventEvents me, DeviceEventEvents test)
    {
        return (me & test) != 0;
    }
}
