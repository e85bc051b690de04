/*
 * Base class for console commands: it holds the dot-split identifier, the safety level Console
 * filters on, and whether Console should print an invoke result. It also gives subclasses shared
 * helpers for checking an argument string against a parameter type and for listing enum values in
 * help text. MethodCommand, PropertyCommand and AliasCommand supply invocation, help and display
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Aurora.ConsoleSystem
{
    internal abstract class Command
    {
        public CommandSafetyLevel SafetyLevel { get; private set; }

        public ReadOnlyCollection<string> Identifiers { get; private set; }
        public string FullIdentifier { get; private set; }

        public bool ReturnsVoid { get; private set; }


        List<string> identifiersInternal;

        protected Command(string fullIdentifier, CommandSafetyLevel safetyLevel, bool returnsVoid)
        {
            ReturnsVoid = returnsVoid;

            FullIdentifier = fullIdentifier;
            // Splits on every dot, so "Aurora.ConsoleSystem.Console.PrintText" gives four
            // identifiers.
            identifiersInternal = fullIdentifier.Split('.').ToList();
            Identifiers = identifiersInternal.AsReadOnly();

            SafetyLevel = safetyLevel;
        }

        /// <summary>
        /// Checks the argument by attempting the conversion with the type's TypeConverter. Any
        /// exception counts as invalid, and the converted value is thrown away.
        /// </summary>
        public static bool IsArgumentConversionValid(string argument, Type parameterType)
        {
            // Object parameters take the raw argument string.
            if (parameterType == typeof(object))
                return true;
            TypeConverter converter = TypeDescriptor.GetConverter(parameterType);

            try
            {
                converter.ConvertFrom(argument);
            }
            catch { return false; }

            return true;
        }

        public abstract void PrintCommandHelp();
        public abstract object Invoke(IEnumerable<string> arguments);
        public abstract override string ToString();

        /// <summary>
        /// Lists each enum value as its integer and its name, joined by commas, as in "0 - Off, 1 -
        /// On". A non-enum type throws.
        /// </summary>
        protected static string EnumDetailString(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException($"Argument {nameof(enumType)} must be an enum type!");

            var stringBuilder = new System.Text.StringBuilder();
            var enumNames = enumType.GetEnumNames();
            var values = enumType.GetEnumValues();
            for (int i = 0; i < enumNames.Length; i++)
            {
                stringBuilder.Append($"{(int)values.GetValue(i)} - {enumNames[i]}");

                if (i != enumNames.Length - 1)
                    stringBuilder.Append(", ");
            }

            return stringBuilder.ToString();
        }
    }
}
