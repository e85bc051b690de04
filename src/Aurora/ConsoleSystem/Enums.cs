/*
 * Enums for console log line kinds, command safety and debug output detail.
 */
namespace Aurora.ConsoleSystem
{
	public enum TextLogItemType
	{
		Warning,
		Error,
		Information,
		InputEcho,
		HelpHeader,
	}

	public enum CommandSafetyLevel
	{ 
		/// <summary>
		/// Values descend from three to zero in declaration order.
		/// </summary>
		PlayerExposed = 3,
		PlayerSafe = 2,
		DeveloperSafe = 1,
		Unsafe = 0,
	}

	public enum DebugInfoLevel
	{ 
		NoOutput,
		FirstLineOnly ,
		ErrorStackTrace, 
		AllStackTrace
	}
}
