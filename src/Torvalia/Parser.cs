using System;

namespace Torvalia
{
    public static class Parser
    {
		/// <summary>
		/// Attempts to parse a boolean value from different commonly used boolean representations.
		/// The input is transformed to lowercase.
		/// "true", "t", "yes" and "y" parse to true;
		/// "false", "f", "no" and "n" parse to false.
		/// Numeric 'booleans' convert to true for every value >= 1, otherwise to false.
		/// Any other input is not parsable and yields false.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		/// <returns></returns>
		public static bool TryParseBoolean(string input, out bool output)
		{
			// Lowercasing first makes matching case-insensitive, so "YES" and "True" match the
			// cases below.
			input = input.ToLower ();

			switch (input)
			{
				case "true":
				case "t":
                case "yes":
                case "y":
                    output = true;
					return true;
				
				case "false":
				case "f":
				case "no":
				case "n":
                    output = false;
					return true;

				default:
                    int parsedInt;
                    // Any integer is accepted: "1" and "42" give true, while "0" and "-3" give
                    // false. "1.5" is not an integer and fails.
                    if (int.TryParse(input, out parsedInt))
                    {
                        output = parsedInt >= 1;
                        return true;
                    }

                    // Unparsable input still sets output to false and reports failure.
                    output = false;
					return false;
			}
		}

        /// <summary>
        ///  Attempts to parse an input string according to its boolean representation
        ///  and invokes the corresponding callback.
        /// </summary>
        /// <param name="input">string to parse (transformed to lowercase before parsing)</param>
        /// <param name="onSuccess">Called if the input string could be successfully parsed</param>
        /// <param name="onFail">called if the input could not be parsed</param>
        /// <returns>true if the input could be parsed</returns>
        public static bool TryParseBoolean(string input, Action<bool> onSuccess = null, Action onFail = null)
		{
            bool parsedBool;
            bool success = TryParseBoolean(input, out parsedBool);

            // At most one callback runs, and a null callback is simply skipped while the return
            // value still reports the outcome.
            if (success && onSuccess != null)
                onSuccess(parsedBool);

            if (!success && onFail != null)
                onFail();

            return success;
        }
	}
}
