namespace Starfish.Common.CommandLine
{
    /// <summary>
    /// A command of the command line, named as it is typed after a dash, e.g. "-Install".
    /// </summary>
    public abstract class CommandBase
    {
        private readonly string _syntaxArguments;

        protected CommandBase(string commandName, string syntaxArguments = null)
        {
            CommandName = commandName;
            _syntaxArguments = syntaxArguments;
        }

        public string CommandName { get; private set; }

        public string GetSyntax()
        {
            return string.IsNullOrEmpty(_syntaxArguments) ? "-" + CommandName : "-" + CommandName + " " + _syntaxArguments;
        }

        public abstract CommandResult Execute(string[] args);

        /// <summary>
        /// The first argument after the command name, or the default when there is none.
        /// </summary>
        protected static string FirstOrDefault(string[] args, string defaultValue)
        {
            return args.Length > 1 ? args[1] : defaultValue;
        }
    }
}
