/*
 * Exposes one static property as a console command that both sets and reads it. When arguments are
 * given, the first is converted with the property type's TypeConverter and passed to the public
 * setter. The current value is then read back and returned for Console to print. A call with no
 * arguments therefore only reports the value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Aurora.ConsoleSystem
{
    internal sealed class PropertyCommand : Command
    {
        /// <summary>
        /// returnsVoid is false, so Console prints the value that Invoke reads back.
        /// </summary>
        public PropertyCommand(PropertyInfo property, CommandSafetyLevel safetyLevel)
            : base($"{property.DeclaringType}.{property.Name}", safetyLevel, false)
        {
            this.property = property;

            if (!IsPropertyValid(property))
                throw new System.ArgumentException($"Property passed to constructor for PropertyConsoleCommand is not valid. Use {GetType()}.{nameof(IsPropertyValid)} to verify properties before passing to the constructor.", nameof(property));
        }

        /// <summary>
        /// Uses the same rule as MethodCommand parameters: the type must be object or convertible
        /// from string.
        /// </summary>
        public static bool IsPropertyValid(PropertyInfo property)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);

            if (property.PropertyType == typeof(object))
                return true;

            if (!converter.CanConvertFrom(typeof(string)))
                return false;

            return true;
        }

        public override string ToString()
        {
            return $"{FullIdentifier} {property.PropertyType}";
        }

        public override object Invoke(IEnumerable<string> arguments)
        {
            // Only the first argument is used, and any others are ignored without a warning. A
            // badly formatted first argument prints an error, and the value is still read back.
            if(arguments.Count() > 0)
            {
                var firstParameter = arguments.First();
                
                if (!IsArgumentConversionValid(firstParameter, property.PropertyType))
                {
                    Console.PrintError($"Argument 1 is an invalid format for required type ({property.PropertyType}) ({firstParameter})");
                }
                else
                {
                    var arg = ConvertArgument(firstParameter);

                    // A conversion that yields null leaves the property unchanged.
                    if (arg != null)
                    {
                        // GetSetMethod without arguments finds only a public setter, so a private
                        // or missing setter is reported as read only.
                        var propSetter = property.GetSetMethod();
                        if (propSetter == null)
                        {
                            Console.PrintWarning("This property is read only!");
                        }
                        else
                        {
                            propSetter.Invoke(null, new object[] { arg });
                        }
                    }
                }
            }

            // The getter runs after any setter call, so a setter that clamps, such as
            // Console.DebugInfoLevel, shows the value actually stored.
            return property.GetGetMethod().Invoke(null, null);
        }

        private object ConvertArgument(string argument)
        {
            // object properties receive the raw argument string unchanged.
            if (property.PropertyType == typeof(object))
            {
                return argument; //the function will do the actual type conversion since its type is object
            }
            else
            {
                TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                return converter.ConvertFrom(argument);
            }
        }

        public override void PrintCommandHelp()
        {
            Console.PrintCommandHelp($"{FullIdentifier}");
            var descAttribute = property.GetCustomAttribute<CommandDescriptionAttribute>();
            string description = "No Description";
            if (descAttribute != null)
                description = descAttribute.CommandDescription;
            Console.PrintCommandHelp($"Description: {description}");

            Console.PrintCommandHelp($"\tAccepts and Returns values of type \"{property.PropertyType}\"");
            if (property.PropertyType.IsEnum)
                Console.PrintCommandHelp($"\t\tPossible Values for {property.PropertyType}: {EnumDetailString(property.PropertyType)}");
        }

        #region Member Variables

        PropertyInfo property;

        #endregion
    }
}
