using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Aurora.ConsoleSystem
{
    /// <summary>
    /// Holds console input text split into contexts (separators and text chunks) and tracks which
    /// context the caret is in.
    /// </summary>
    public sealed class CommandInput
    {
        #region Properties

        public string Text
        {
            // Text is rebuilt from the contexts on every read, so it reflects context edits
            // instead of the last assigned string.
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (var context in contexts)
                {
                    builder.Append(context.CurrentText);
                }

                text = builder.ToString();

                return text;
            }
            set
            {
                // Assigning the same text does nothing, so contexts and the selection are not
                // rebuilt needlessly; with no contexts yet (a new input) they are built.
                if (Text != value || contexts.Count == 0)
                {
                    text = value;
                    parsedCommands = CommandParser.ParseCommands(text);

                    RefreshContexts();
                    RecalculateSelectedContext();
                }
            }
        }

        public int CaretIndex
        {
            get { return caretIndex; }
            set
            {
                caretIndex = value;

                RecalculateSelectedContext();
            }
        }

        public CommandInputContext SelectedContext => selectedContext;

        #endregion

        #region Initialization

        public CommandInput()
        {
            // Text is set before CaretIndex because selecting a context needs the contexts built
            // from the text.
            Text = string.Empty;
            CaretIndex = 0;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Separators are treated as one character wide; a caret right at the end of a chunk still
        /// selects that chunk, since the test compares against CaretIndex - 1.
        /// </summary>
        void RecalculateSelectedContext()
        {
            int caretCounter = 0;
            foreach (var context in contexts)
            {
                if (context is CommandInputContextSeparator)
                {
                    caretCounter++;
                    continue;
                }
                else
                {
                    if (caretCounter <= CaretIndex && caretCounter + context.CurrentText.Length > (CaretIndex - 1))
                    {
                        selectedContext = context as CommandInputContext;
                        return;
                    }
                    else
                    {
                        caretCounter += context.CurrentText.Length;
                        continue;
                    }
                }
            }

            // Null means the caret is on a separator or past the end of the text.
            selectedContext = null;
        }

        /// <summary>
        /// Keeps leading and trailing contexts that still line up with the new text at separator
        /// boundaries, and rebuilds only the changed middle span.
        /// </summary>
        void RefreshContexts()
        {
            List<CommandInputContextBase> validStartContexts = new List<CommandInputContextBase>();
            List<CommandInputContextBase> validEndContexts = new List<CommandInputContextBase>();
            int startIndex = 0;
            int endIndex = text.Length - 1;

            int validStartCounter = 0;
            for (int i = 0; i < contexts.Count; i++)
            {
                // Stops once a kept prefix would reach the end of the text, because the
                // next-character check needs a character to look at, or at a context whose text
                // the new text no longer holds at that position.
                if (validStartCounter + contexts[i].CurrentText.Length >= text.Length
                    || string.CompareOrdinal(text, validStartCounter, contexts[i].CurrentText, 0, contexts[i].CurrentText.Length) != 0)
                    break;

                var startSeparator = contexts[i] is CommandInputContextSeparator;
                var nextCharSeparator = Regex.Match(text[validStartCounter + contexts[i].CurrentText.Length].ToString(), @"[\(\) ;]{1}").Success;
                if (!startSeparator && !nextCharSeparator)
                    break;

                validStartContexts.Add(contexts[i]);

                validStartCounter += contexts[i].CurrentText.Length;
                startIndex = validStartCounter;
            }

            int validEndCounter = text.Length;
            for (int i = contexts.Count - 1; i >= 0; i--)
            {
                // validEndCounter starts at text.Length, so this check ends the loop on its first
                // pass and no trailing contexts are kept.
                if (validEndCounter >= text.Length)
                    break;

                var startSeparator = contexts[i] is CommandInputContextSeparator;
                var nextCharSeparator = Regex.Match(text[validEndCounter - contexts[i].CurrentText.Length].ToString(), @"[\(\) ;]{1}").Success;
                if (!startSeparator && !nextCharSeparator)
                    break;

                validEndContexts.Add(contexts[i]);

                validEndCounter -= contexts[i].CurrentText.Length;
                endIndex = validEndCounter - 1;
            }

            //remove any invalid contexts
            contexts.Clear();

            contexts.AddRange(validStartContexts);

            // startIndex..endIndex is inclusive; with empty text endIndex is -1, so the loop never
            // runs and the empty-context fallback below applies.
            for (int i = startIndex; i <= endIndex; i++)
            {
                //take a chunk from startIndex to either the next separator or endIndex
                //then create a valid context input and increment the loop counter by the size of the context so we skip over it
                //repeat until the endIndex checkpoint is reached

                var strToCheck = text.Substring(i, (endIndex + 1) - i);

                Match match = Regex.Match(strToCheck, @"[\(\) ;]{1}");

                if (match.Success && match.Index == 0)
                {
                    // A separator context is one character, stored at its offset i in the text.
                    contexts.Add(new CommandInputContextSeparator(text[match.Index + i].ToString(), match.Index + i));
                }
                else
                {
                    int chunkLength = 0;
                    if (match.Success)
                    {
                        chunkLength = match.Index; //stop at the next separator, which gets its own context
                    }
                    else
                        chunkLength = (endIndex + 1) - i; //just grab the whole thing

                    string chunk = text.Substring(i, chunkLength);
                    CommandInputContext context = new CommandInputContext(chunk, i);

                    contexts.Add(context);

                    // The loop adds one more, so i lands on the first character after the chunk
                    // just added.
                    i += chunk.Length - 1;
                }
            }

            //insert valid end contexts
            for (int i = validEndContexts.Count - 1; i >= 0; i--)
            {
                contexts.Add(validEndContexts[i]);
            }

            //if there's no contexts after this all is said and done (empty string or something), just add an input context with no text
            if (contexts.Count == 0)
                contexts.Add(new CommandInputContext(string.Empty, 0));
        }

        #endregion

        #region Member Variables

        string text;
        int caretIndex;
        CommandInputContext selectedContext;
        List<CommandInputContextBase> contexts = new List<CommandInputContextBase>();
        List<CommandCall> parsedCommands = new List<CommandCall>();

        #endregion
    }
}
