using System;

/// <summary>
/// State changes of the ASV controller, combined as flags.
/// </summary>
[Flags]
public enum ASVStatusEvents
{
	NONE = 0,
	STARTED = 1 << 0,
	SLEEPING = 1 << 1,
	PRESSURE_LIMITED = 1 << 2,
}
