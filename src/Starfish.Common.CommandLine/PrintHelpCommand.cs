/*
 * Prints usage with the entry assembly's file name as the program name, then the syntax line of
 * each command registered with the runner and a note on abbreviated names. It always returns
 * success.
 */
using System;
using System.IO;
using System.Reflection;

namespace Starfish.Common.CommandLine
{
    public class PrintHelpCommand : CommandBase
    {
        private readonly CommandLineRunner _runner;

        public PrintHelpCommand(CommandLineRunner runner) : base("Help") => _runner = runner;

        public override CommandResult Execute(string[] args)
        {
            Console.WriteLine();

            Console.WriteLine("Usage:");
            Console.WriteLine("\t{0} -command [arg1, arg2, ...].", Path.GetFileName(Assembly.GetEntryAssembly().Location));
            Console.WriteLine();

            Console.WriteLine("Commands:");

            // Reads the runner's live list, so commands registered after this object was created
            // still appear.
            foreach (var command in _runner.Commands)
            {
                Console.WriteLine("\t" + command.GetSyntax());
            }

            Console.WriteLine();
            Console.WriteLine("\tNote: 'VeryLongCommand' can be shortened to e.g. 'VeLoComm' or even 'vlc'.");

            return CommandResult.Success();
        }
    }
}
