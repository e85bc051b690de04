/*
 * Disable behaviours, plus once-only settings that each take a separate bit, so they combine.
 */
using System;

namespace Aurora.Unity.EventAction
{
	public enum EventActionDisableAction
	{
		Reset,
		Pause,
		None
	}

	[Flags]
	public enum EventActionSettingFlags
	{
		TriggerOnlyOnce = 0x01,
		ActionOnlyOnce = 0x02
	}
}
