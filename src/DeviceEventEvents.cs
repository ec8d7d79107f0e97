using System;

/// <summary>
/// Device events, combined as flags.
/// </summary>
[Flags]
public enum DeviceEventEvents
{
	NONE = 0,
	RUN_MODE_CHANGED = 1 << 0,
	SCENARIO_CHANGED = 1 << 1,
	CHAPTER_CHANGED = 1 << 2,
}
