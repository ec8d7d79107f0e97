/// <summary>
/// Tests whether an ASVStatusEvents flags value shares at least one set bit with another.
/// </summary>
public static class ASVStatusEventsExtension
{
    public static bool contains(this ASVStatusEvents me, ASVStatusEvents test)
    {
        return (me & test) != 0;
    }
}
