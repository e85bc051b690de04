using System;

namespace Aurora.ConsoleSystem
{
	/// <summary>
	/// Sets the safety level of a console command; members without it default to Unsafe.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class CommandSafetyLevelAttribute : Attribute
	{
		public CommandSafetyLevelAttribute(CommandSafetyLevel safetyLevel)
		{
			SafetyLevel = safetyLevel;
		}

		public CommandSafetyLevel SafetyLevel { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class CommandDescriptionAttribute : Attribute
	{
		public CommandDescriptionAttribute(string commandDescription)
		{
			CommandDescription = commandDescription;
		}

		public string CommandDescription { get; private set; }
	}
}
