/*
 * Dispatches a command line to one of the registered commands and turns its outcome into console
 * output and an exit code. Register fills Commands. Process matches args[0] against each
 * CommandName with SmartMatch and runs the chosen command with the full array. It then prints the
 * status and message, adds the syntax for results that are not Success, and returns -1 only for
 * Failure. When zero or several commands match, an UnknownCommand runs instead.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Starfish.Common.CommandLine
{
    public class CommandLineRunner
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CommandLineRunner));

        /// <summary>
        /// Registration order is the order in which PrintHelpCommand lists the commands.
        /// </summary>
        public readonly List<CommandBase> Commands = new List<CommandBase>();

        public void Register(CommandBase command) => Commands.Add(command);

        public int Process(string[] args)
        {
            var command = GetCommand(args);

            CommandResult result;

            try
            {
                Console.WriteLine();
                Console.WriteLine("Executing:");
                Console.WriteLine("\t{0}", command.CommandName);
                _log.InfoFormat("Executing {0}...", command.GetType());

                result = command.Execute(args);
            }
            catch (Exception ex)
            {
                _log.Fatal(ex);
                // Any exception from a command becomes an ordinary failure carrying its message,
                // so Process still prints a result and returns -1.
                result = CommandResult.Failure(ex.Message);
            }

            PrintResult(result);
            PrintSyntax(result, command);

            _log.InfoFormat("Finished executing {0}.", command.GetType());

            return result.Status == CommandStatus.Failure ? -1 : 0;
        }

        private static void PrintResult(CommandResult result)
        {
            Console.WriteLine("");

            if (string.IsNullOrEmpty(result.Message))
            {
                _log.InfoFormat("{0}.", result.Status);
                Console.WriteLine("{0}.", result.Status);
            }
            else
            {
                _log.InfoFormat("{0}: {1}.", result.Status, result.Message);
                Console.WriteLine("{0}:", result.Status);
                Console.WriteLine("\t{0}", result.Message);
            }
        }

        private static void PrintSyntax(CommandResult result, CommandBase command)
        {
            // UnknownCommand has already printed the full help, so its syntax is not repeated.
            if (result.Status == CommandStatus.Success || command is UnknownCommand)
            {
                return;
            }

            var syntax = command.GetSyntax();
            if (!string.IsNullOrEmpty(syntax))
            {
                Console.WriteLine("");
                Console.WriteLine("Syntax:");
                Console.WriteLine("\t{0}", syntax);
            }
        }

        private CommandBase GetCommand(string[] args)
        {
            var commandName = ExtractCommandName(args);

            _log.InfoFormat("Command line argument: {0}.", commandName);

            var found = Commands.FindAll(x => SmartMatch.IsMatch(x.CommandName, commandName));

            // Only a single match runs. With no arguments the name is null, which matches nothing,
            // giving "Unknown command."; "s" would match both Start and Stop if both are
            // registered, so both names are listed.
            if (found.Count == 1)
            {
                return found[0];
            }
            else
            {
                var matched = found.ConvertAll(x => x.CommandName);
                return new UnknownCommand(this, matched);
            }
        }

        internal static string ExtractCommandName(string[] args)
        {
            if (args.Length == 0)
            {
                return null;
            }

            // Leading dashes are stripped, so "-install" and "--install" both give "install".
            return args[0].TrimStart('-');
        }
    }
}
