/*
 * Holds one parsed console call, an identifier and its argument strings. The arguments are copied
 * into a private list that is exposed read-only, so later changes to the source sequence do not
 * reach the call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aurora.ConsoleSystem
{
    internal sealed class CommandCall
    {
        public string Identifier { get; private set; }
        public ReadOnlyCollection<string> Arguments { get; private set; }

        public CommandCall(string identifier, IEnumerable<string> arguments)
        {
            Identifier = identifier;
            this.arguments.AddRange(arguments);
            Arguments = this.arguments.AsReadOnly();
        }

        private CommandCall() { }

        List<string> arguments = new List<string>();
    }
}
