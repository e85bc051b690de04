/*
 * Static command console that, at type initialisation, registers each static method and property
 * of the executing assembly that passes the MethodCommand or PropertyCommand checks as a command.
 * Submitted strings are parsed into calls, and each call is resolved by exact identifier among the
 * commands at or above the current safety level. The matching command is invoked and its result is
 * reported through the NewEntryLogged event. Aliases are added to and removed from the same
 * command list at runtime. Output is produced only while some handler is subscribed, and every
 * submission ends by resetting the shared CurrentUserInput to empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Aurora.ConsoleSystem
{
    public static class Console
    {
        /// <summary>
        /// The input being edited. SubmitCommand clears its text and caret after each submission,
        /// whatever the outcome.
        /// </summary>
        public static CommandInput CurrentUserInput { get; private set; }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        [CommandDescription("Amount of detail displayed for logged debug lines.")]
        public static DebugInfoLevel DebugInfoLevel
        {
            get => debugInfoLevel;
            // Out-of-range casts are clamped into NoOutput..AllStackTrace rather than rejected, so a
            // numeric argument such as 99 becomes AllStackTrace.
            set => debugInfoLevel = (DebugInfoLevel)Math.Clamp((int)value, (int)DebugInfoLevel.NoOutput, (int)DebugInfoLevel.AllStackTrace);
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerExposed)]
        [CommandDescription("Commands lower than this safety level will not appear or be callable.")]
        public static CommandSafetyLevel CommandSafetyLevel
        {
            get => commandSafetyLevel;
            // Values outside Unsafe..PlayerExposed are clamped into that range. A value below
            // PlayerSafe first prints an error and is then stored after clamping.
            set
            {
                if (value < CommandSafetyLevel.PlayerSafe)
                    PrintError("CommandSafetyLevel cannot be lowered below PlayerSafe in a release build!");

                commandSafetyLevel = (CommandSafetyLevel)Math.Clamp((int)value, (int)CommandSafetyLevel.Unsafe, (int)CommandSafetyLevel.PlayerExposed);
            }
        }

        /// <summary>
        /// Read-only views over allCommands and submittedCommands: callers see later additions but
        /// cannot change the lists through them.
        /// </summary>
        internal static ReadOnlyCollection<Command> AllCommands { get; private set; }
        internal static ReadOnlyCollection<string> SubmittedCommands { get; private set; }

        public static event Action<TextLogItem> NewEntryLogged;

        /// <summary>
        /// The lists must exist before AddCommands runs, because registration appends to
        /// allCommands. CurrentUserInput is built last.
        /// </summary>
        static Console()
        {
            allCommands = new List<Command>();
            submittedCommands = new List<string>();
            AllCommands = allCommands.AsReadOnly();
            SubmittedCommands = submittedCommands.AsReadOnly();

            AddCommands(Assembly.GetExecutingAssembly());

            CurrentUserInput = new CommandInput();
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        public static void PrintText(string text)
        {
            // Nothing is logged when no handler is subscribed. The lock uses the current delegate
            // instance as its monitor, and that instance is replaced whenever a handler is added
            // or removed.
            if (NewEntryLogged is not null)
            {
                lock (NewEntryLogged)
                {
                    NewEntryLogged(new TextLogItem(NullCheckString(text), TextLogItemType.Information));
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        public static void PrintWarning(string text)
        {
            if (NewEntryLogged is not null)
            {
                lock (NewEntryLogged)
                {
                    NewEntryLogged(new TextLogItem(NullCheckString(text), TextLogItemType.Warning));
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        public static void PrintError(string text)
        {
            if (NewEntryLogged is not null)
            {
                lock (NewEntryLogged)
                {
                    NewEntryLogged(new TextLogItem(NullCheckString(text), TextLogItemType.Error));
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        public static string SanatiseCommandString(string value)
        {
            // Removes every bell, backspace, tab, carriage return, vertical tab, form feed and
            // newline character; inside a character class, \b means backspace. This way, tabbed or
            // multi-line input reaches the parser as a single line.
            return Regex.Replace(value, @"[\a\b\t\r\v\f\n]*", string.Empty);
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        public static void PrintCommandHelp(string text)
        {
            if (NewEntryLogged is not null)
            {
                lock (NewEntryLogged)
                {
                    NewEntryLogged(new TextLogItem(NullCheckString(text), TextLogItemType.HelpHeader));
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.DeveloperSafe)]
        public static void SubmitCommand(string commandString, bool echoCommand = true, bool addToHistory = true)
        {
            commandString = SanatiseCommandString(commandString);

            var commandCalls = CommandParser.ParseCommands(commandString);

            if (commandCalls.Count > 0)
            {
                if (echoCommand)
                    PrintCommandEcho(commandString);

                foreach (var call in commandCalls)
                {
                    var matchingCommands = FindMatchingCommands(call);
                    // Matching ignores argument count and types, so overloads sharing a name are
                    // reported as ambiguous and none of them run.
                    if (matchingCommands.Count > 1)
                    {
                        PrintError(call.Identifier);
                        PrintError("Multiple commands match the given signature!");
                        foreach (Command command in matchingCommands)
                            PrintError(command.ToString());
                    }
                    else if (matchingCommands.Count == 1)
                    {
                        var output = matchingCommands[0].Invoke(call.Arguments);
                        // Void methods and aliases print nothing. Property commands print the
                        // value they read back, and a null result prints "Null".
                        if (!matchingCommands[0].ReturnsVoid)
                            PrintText(output is not null ? output.ToString() : "Null");
                    }
                    else
                        PrintError("This console call does not match any known commands!");
                }

                if (addToHistory)
                    submittedCommands.Add(commandString);
            }

            CurrentUserInput.Text = string.Empty;
            CurrentUserInput.CaretIndex = 0;
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerExposed)]
        public static void GetCommandHelp(string commandIdentifier = null)
        {
            if (commandIdentifier == null)
            {
                PrintCommandHelp("Include a command as a parameter to the call to GetCommandHelp to get help on a specific command!");
                return;
            }

            var matchingCommands = FindMatchingCommands(new CommandCall(commandIdentifier, new string[] { }));

            if (matchingCommands.Count == 0)
                PrintWarning($"No commands match the given command \"{commandIdentifier}\"");
            foreach (Command command in matchingCommands)
            {
                command.PrintCommandHelp();
            }
        }

        /// <summary>
        /// Adds all valid static methods and properties from a (perhaps external) assembly (typically the currently running one).
        /// <para>
        /// Only supports static methods, and parameters and property types which are supported by TypeConverters.
        /// </para>
        /// </summary>
        public static void AddCommands(Assembly targetAssembly)
        {
            Type[] types = targetAssembly.GetTypes();

            foreach (Type type in types)
            {
                // Both public and non-public static methods are considered, so private static
                // helpers in this class also become commands.
                var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

                foreach (MethodInfo method in methods)
                {
                    // Skips methods named like property accessors, because the properties
                    // themselves are registered below as PropertyCommand instances.
                    if (method.Name.StartsWith("get_"))
                        continue;
                    if (method.Name.StartsWith("set_"))
                        continue;

                    if (!MethodCommand.IsMethodValid(method))
                        continue;

                    // A method without a CommandSafetyLevel attribute defaults to Unsafe, the
                    // bottom of the range the CommandSafetyLevel setter accepts. Only the first
                    // attribute found is read.
                    CommandSafetyLevel safetyLevel = CommandSafetyLevel.Unsafe;
                    var commandSafetyAttributes = (CommandSafetyLevelAttribute[])method.GetCustomAttributes(typeof(CommandSafetyLevelAttribute), false);
                    if (commandSafetyAttributes.Length > 0)
                        safetyLevel = commandSafetyAttributes[0].SafetyLevel;

                    var command = new MethodCommand(method, safetyLevel);
                    allCommands.Add(command);
                }

                // Each static property that passes the check is registered, with or without a
                // setter; PropertyCommand reports read-only ones when it is given an argument.
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

                foreach (PropertyInfo property in properties)
                {
                    if (!PropertyCommand.IsPropertyValid(property))
                        continue;

                    CommandSafetyLevel safetyLevel = CommandSafetyLevel.Unsafe;
                    var commandSafetyAttributes = (CommandSafetyLevelAttribute[])property.GetCustomAttributes(typeof(CommandSafetyLevelAttribute), false);
                    if (commandSafetyAttributes.Length > 0)
                        safetyLevel = commandSafetyAttributes[0].SafetyLevel;

                    var command = new PropertyCommand(property, safetyLevel);
                    allCommands.Add(command);
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerSafe)]
        static string NullCheckString(string text)
        {
            if (text == null)
                return "Null";
            return text;
        }

        [CommandSafetyLevel(CommandSafetyLevel.DeveloperSafe)]
        static void PrintCommandEcho(string text)
        {
            if (NewEntryLogged is not null)
            {
                lock (NewEntryLogged)
                {
                    NewEntryLogged(new TextLogItem(text, TextLogItemType.InputEcho));
                }
            }
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerExposed)]
        static void Alias(string aliasString, string commandString)
        {
            foreach (var command in allCommands)
            {
                if (command.FullIdentifier == aliasString)
                {
                    if (command.GetType() == typeof(AliasCommand))
                    {
                        Dealias(aliasString);
                        break;
                    }
                    else
                    {
                        Console.PrintError($"Command already exists with the identifier \"{aliasString}\"!");
                        return;
                    }
                }
            }

            // commandString is not checked here; it is parsed and resolved only when the alias is
            // invoked.
            allCommands.Add(new AliasCommand(aliasString, commandString));

            Console.PrintText($"Alias \"{aliasString}\" -> \"{commandString}\" registered!");
        }

        [CommandSafetyLevel(CommandSafetyLevel.PlayerExposed)]
        static void Dealias(string aliasString)
        {
            foreach (var command in allCommands)
            {
                var aliasCommand = command as AliasCommand;
                if (aliasCommand == null)
                    continue;

                if (command.FullIdentifier == aliasString)
                {
                    allCommands.Remove(command);
                    Console.PrintText($"Alias \"{aliasCommand.FullIdentifier}\" -> \"{aliasCommand.AliasedString}\" de-registered!");
                    return;
                }
            }

            PrintText("No alias exists with the identifier \"" + aliasString + "\"!");
        }


        #region Internal

        /// <summary>
        /// Returns every visible command whose full identifier equals the call's identifier
        /// exactly, with case counting; the call's arguments are never consulted. A command is
        /// visible when its safety level is not below the console's current level.
        /// </summary>
        internal static List<Command> FindMatchingCommands(CommandCall call)
        {
            var foundCommands = new List<Command>();
            for (int i = 0; i < allCommands.Count; i++)
            {
                var candidateCommand = allCommands[i];

                if (candidateCommand.SafetyLevel < CommandSafetyLevel)
                    continue;

                if (candidateCommand.FullIdentifier == call.Identifier)
                    foundCommands.Add(allCommands[i]);
            }
            return foundCommands;
        }

        #endregion

        #region Member Variables

        static List<Command> allCommands;
        static List<string> submittedCommands;

        static DebugInfoLevel debugInfoLevel = DebugInfoLevel.FirstLineOnly;
        /// <summary>
        /// With this default, a command is listed or callable only when its level is not below
        /// PlayerExposed.
        /// </summary>
        static CommandSafetyLevel commandSafetyLevel = CommandSafetyLevel.PlayerExposed;

        #endregion
    }
}
