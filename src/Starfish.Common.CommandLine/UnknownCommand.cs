/*
 * Stands in when the command name matches zero or several registered commands. It prints the full
 * help, then fails with either "Unknown command." or the list of matching names.
 */
using System.Collections.Generic;

namespace Starfish.Common.CommandLine
{
    public class UnknownCommand : CommandBase
    {
        private readonly List<string> _matched;
        private readonly PrintHelpCommand _printHelp;

        /// <summary>
        /// Named Help, so the runner's Executing line shows Help.
        /// </summary>
        public UnknownCommand(CommandLineRunner runner, List<string> matched) : base("Help")
        {
            _matched = matched;
            _printHelp = new PrintHelpCommand(runner);
        }

        public override CommandResult Execute(string[] args)
        {
            // The help's own Success result is discarded, because this command always reports
            // failure.
            _printHelp.Execute(args);

            if (_matched.Count == 0)
            {
                return CommandResult.Failure("Unknown command.");
            }
            else
            {
                return CommandResult.Failure("Many commands matched: " + string.Join(", ", _matched));
            }
        }
    }
}
