using System.Collections.Generic;
using System.Text;

namespace Aurora.ConsoleSystem
{
    /// <summary>
    /// Splits console text into calls. ';' ends a call, whitespace ends a token, and "( … )"
    /// groups one token that may hold spaces, ';' and nested parentheses. The first token of a
    /// call is its identifier, the rest are its arguments. Never throws.
    /// </summary>
    internal static class CommandParser
    {
        internal static List<CommandCall> ParseCommands(string text)
        {
            var calls = new List<CommandCall>();
            if (string.IsNullOrWhiteSpace(text))
                return calls;

            var tokens = new List<string>();
            var token = new StringBuilder();
            // A group is kept even when empty, so "()" gives an empty-string argument.
            bool inToken = false;
            int depth = 0;

            foreach (char c in text)
            {
                if (depth > 0)
                {
                    if (c == '(')
                        depth++;
                    else if (c == ')')
                        depth--;

                    // Only the outermost parentheses are stripped; nested ones stay in the text.
                    if (depth > 0)
                        token.Append(c);
                    else
                        EndToken(tokens, token, ref inToken);
                }
                else if (c == '(')
                {
                    EndToken(tokens, token, ref inToken);
                    depth = 1;
                    inToken = true;
                }
                else if (c == ')')
                {
                    // A stray ')' is dropped and, like the other separators, ends the token.
                    EndToken(tokens, token, ref inToken);
                }
                else if (c == ';')
                {
                    EndToken(tokens, token, ref inToken);
                    EndCall(calls, tokens);
                }
                else if (char.IsWhiteSpace(c))
                {
                    EndToken(tokens, token, ref inToken);
                }
                else
                {
                    token.Append(c);
                    inToken = true;
                }
            }

            // An unclosed group runs to the end of the text.
            EndToken(tokens, token, ref inToken);
            EndCall(calls, tokens);

            return calls;
        }

        static void EndToken(List<string> tokens, StringBuilder token, ref bool inToken)
        {
            if (inToken)
                tokens.Add(token.ToString());

            token.Clear();
            inToken = false;
        }

        /// <summary>
        /// Calls with no tokens, e.g. from ";;" or a trailing ';', are skipped.
        /// </summary>
        static void EndCall(List<CommandCall> calls, List<string> tokens)
        {
            if (tokens.Count > 0)
                calls.Add(new CommandCall(tokens[0], tokens.GetRange(1, tokens.Count - 1)));

            tokens.Clear();
        }
    }
}
