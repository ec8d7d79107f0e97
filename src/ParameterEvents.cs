using System;

/// <summary>
/// What changed on a Parameter; handlers receive these flags.
/// </summary>
[Flags]
public enum ParameterEvents
{
	NONE = 0,
	VALUE = 1 << 0,
	_ANY = ~0,
}
