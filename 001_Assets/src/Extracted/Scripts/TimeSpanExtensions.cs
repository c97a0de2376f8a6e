using System;

public static class TimeSpanExtensions
{
	/// <summary>
	/// The time span scaled by factor (e.g. training time by a production-speed multiplier).
	/// </summary>
	public static TimeSpan MultiplyBy(this TimeSpan span, float factor)
	{
		return TimeSpan.FromTicks((long)(span.Ticks * (double)factor));
	}
}
