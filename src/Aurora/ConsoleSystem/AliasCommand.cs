/*
 * Stores a command string under a new identifier and, when called, resubmits that string to
 * Console with the call's arguments appended. The alias therefore runs whatever commands the
 * string names. Console.Alias adds these to the shared command list and Console.Dealias removes
 * them.
 */
using System.Collections.Generic;
using System.Text;

namespace Aurora.ConsoleSystem
{
    /// <summary>
    /// Represents a Console.SubmitCommand call with a fixed string.
    /// </summary>
    internal sealed class AliasCommand : Command
    {
        public string AliasedString { get; private set; }

        /// <summary>
        /// Registered as PlayerExposed, the top of the range the Console safety setter allows, so
        /// an alias passes the safety filter at every allowed level. Passing true for returnsVoid
        /// keeps Console from printing the null that Invoke returns.
        /// </summary>
        public AliasCommand(string identifier, string aliasedString)
            : base(identifier, CommandSafetyLevel.PlayerExposed, true)
        {
            this.AliasedString = aliasedString;
        }

        public override object Invoke(IEnumerable<string> arguments)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(AliasedString);

            // Each argument is added after a space and wrapped in parentheses. With AliasedString
            // "Foo.Bar" and arguments a and b, the submitted text is "Foo.Bar (a) (b)".
            foreach (var argument in arguments)
            {
                stringBuilder.Append(" (");
                stringBuilder.Append(argument);
                stringBuilder.Append(")");
            }

            Console.SubmitCommand(stringBuilder.ToString(), echoCommand: true, addToHistory: false);

            return null;
        }

        public string ToDetailedString()
        {
            return $"({FullIdentifier}) -> ({AliasedString})";
        }

        public override string ToString()
        {
            return AliasedString;
        }

        public override void PrintCommandHelp()
        {
            // Matches only a command whose full identifier equals the whole aliased string, so an
            // aliased string that carries arguments matches nothing and prints nothing.
            var commands = Console.FindMatchingCommands(new CommandCall(AliasedString, new string[] { }));
            foreach (var command in commands)
            {
                command.PrintCommandHelp();
            }
        }
    }
}
