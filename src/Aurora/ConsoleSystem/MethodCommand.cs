/*
 * Wraps one static method as a console command. Arguments arrive as strings, are checked and
 * converted with each parameter's TypeConverter, padded with declared defaults, and passed to a
 * reflection call with no target instance. Invoke checks formats first, then ConvertArguments
 * checks counts and builds the argument array. If either step fails, it prints a message and
 * returns null without calling the method. Help output lists parameters, enum values and the
 * return type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Aurora.ConsoleSystem
{
    internal sealed class MethodCommand : Command
    {
        /// <summary>
        /// The identifier is the declaring type's full name plus the method name, as in
        /// "Aurora.ConsoleSystem.Console.PrintText", and returnsVoid comes from the return type.
        /// Validation runs after the base constructor, so an invalid method throws only once the
        /// identifier is already built.
        /// </summary>
        public MethodCommand(MethodInfo method, CommandSafetyLevel safetyLevel)
            : base($"{method.DeclaringType}.{method.Name}", safetyLevel, method.ReturnType == typeof(void))
        {
            this.method = method;

            if (!IsMethodValid(method))
                throw new ArgumentException($"Method passed to constructor for MethodConsoleCommand is not valid. Use {GetType()}.{nameof(IsMethodValid)} to verify methods before passing to the constructor.", nameof(method));
        }

        /// <summary>
        /// A method qualifies when each parameter is object or has a TypeConverter that converts
        /// from string. A parameterless method always qualifies.
        /// </summary>
        public static bool IsMethodValid(MethodInfo method)
        {
            var parameters = method.GetParameters();
            foreach (ParameterInfo parameter in parameters)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(parameter.ParameterType);

                if (parameter.ParameterType == typeof(object))
                    continue;
                else if (!converter.CanConvertFrom(typeof(string)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Arguments beyond the parameter count are not format-checked here; ConvertArguments warns
        /// about them and drops them. The first badly formatted argument stops the call before
        /// anything is converted.
        /// </summary>
        public override object Invoke(IEnumerable<string> arguments)
        {
            var parameterInfo = method.GetParameters();

            int argumentIndex = 0;
            foreach (string argument in arguments)
            {
                if (parameterInfo.Length <= argumentIndex)
                    break;

                Type parameterType = parameterInfo[argumentIndex].ParameterType;
                if (!IsArgumentConversionValid(argument, parameterType))
                {
                    Console.PrintError($"Argument {argumentIndex + 1} ({argument}) is an invalid format for required type ({parameterType})!");
                    return null;
                }

                argumentIndex++;
            }

            // The arguments sequence is enumerated a second time here, so it must yield the same
            // strings both times.
            object[] invokeArguments = ConvertArguments(arguments.ToList());
            if (invokeArguments != null)
            {
                var returnVal = method.Invoke(null, invokeArguments);
                if (method.ReturnType != typeof(void))
                    return returnVal;
                else return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Appends each parameter type's full name after the identifier, as in "X.Foo System.Int32
        /// System.String". Console prints these when several commands share an identifier.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(FullIdentifier);
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                stringBuilder.Append(' ');
                stringBuilder.Append(parameter.ParameterType);
            }
            return stringBuilder.ToString();
        }

        private object[] ConvertArguments(IEnumerable<string> argumentStrings)
        {
            var parameterInfo = method.GetParameters();

            // Optional parameters are not counted. For a method (int a, bool b = true), one
            // argument is enough: "5" yields 5 for a and the declared default true for b.
            var requiredParams = parameterInfo.Count(x => !x.IsOptional);
            if (requiredParams > argumentStrings.Count())
            {
                Console.PrintError($"Not enough parameters for command \"{FullIdentifier}\"!");
                PrintCommandHelp();
                return null;
            }

            var invokeArguments = new List<object>();
            int i = 0;
            foreach (var argument in argumentStrings)
            {
                if (i == parameterInfo.Length)
                {
                    Console.PrintWarning($"Too many parameters for command \"{FullIdentifier}\"!");
                    break;
                }

                var converter = TypeDescriptor.GetConverter(parameterInfo[i].ParameterType);

                // object parameters receive the raw string without conversion.
                if (parameterInfo[i].ParameterType == typeof(object))
                    invokeArguments.Add(argument);
                else
                    invokeArguments.Add(converter.ConvertFrom(argument));
                i++;
            }

            // Fills each parameter left without an argument with its declared DefaultValue, in
            // order.
            while (invokeArguments.Count < parameterInfo.Length)
                invokeArguments.Add(parameterInfo[invokeArguments.Count].DefaultValue);

            return invokeArguments.ToArray();
        }

        /// <summary>
        /// Prints the identifier, then the CommandDescription text or "No Description". Next comes
        /// one line per parameter, followed by the enum values when the parameter type is an enum,
        /// and finally the return type.
        /// </summary>
        public override void PrintCommandHelp()
        {
            Console.PrintCommandHelp($"Full Identifier: {FullIdentifier}");
            var descAttribute = method.GetCustomAttribute<CommandDescriptionAttribute>();
            string description = "No Description";
            if (descAttribute != null)
                description = descAttribute.CommandDescription;
            Console.PrintCommandHelp($"Description: {description}");
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                Console.PrintCommandHelp($"\tParameter {i + 1}: \"{parameters[i].Name}\" Type: \"{parameters[i].ParameterType}\"");
                if (parameters[i].ParameterType.IsEnum)
                    Console.PrintCommandHelp($"\t\tPossible Values for {parameters[i].ParameterType}: {EnumDetailString(parameters[i].ParameterType)}");
            }

            Console.PrintCommandHelp($"\tReturn Type: \"{method.ReturnType}\"");
        }

        #region Member Variables

        MethodInfo method;

        #endregion
    }
}
