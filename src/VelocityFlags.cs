using System;

/// <summary>
/// Axes that CalculateUpdatedVelocity zeroes.
/// </summary>
[Flags]
public enum VelocityFlags
{
	None = 0,
	DisableX = 1,
	DisableY = 2,
	DisableZ = 4,
}
