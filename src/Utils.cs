using UnityEngine;

/// <summary>
/// Small helpers shared by the UI scripts.
/// </summary>
public static class Utils
{
    /// <summary>
    /// The screen size reduced by its greatest common divisor, e.g. 1920 x 1080 gives (16, 9).
    /// </summary>
    public static Vector2 GetAspectRatio(int width, int height)
    {
        int a = width, b = height;
        while (b != 0)
        {
            int t = a % b;
            a = b;
            b = t;
        }
        return a == 0 ? Vector2.zero : new Vector2(width / a, height / a);
    }

    /// <summary>
    /// True when a and b differ by at most threshold; a negative threshold uses Mathf.Approximately.
    /// </summary>
    public static bool Approximately(float a, float b, float threshold)
    {
        if (threshold < 0)
        {
            return Mathf.Approximately(a, b);
        }
        return Mathf.Abs(a - b) <= threshold;
    }
}
