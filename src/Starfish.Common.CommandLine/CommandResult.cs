/*
 * Commands report their outcome only through the static factories below, because the constructor
 * is private. Each factory fixes the status, and the file helpers also build the message text.
 */
namespace Starfish.Common.CommandLine
{
    /// <summary>
    /// The outcome of a command: its status and an optional message for the user.
    /// </summary>
    public class CommandResult
    {
        public CommandStatus Status { get; private set; }
        public string Message { get; private set; }

        private CommandResult(CommandStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public static CommandResult Success(string message = null) => new CommandResult(CommandStatus.Success, message);

        public static CommandResult Warning(string message) => new CommandResult(CommandStatus.Warning, message);

        public static CommandResult Failure(string message) => new CommandResult(CommandStatus.Failure, message);

        /// <summary>
        /// Counts as a Failure, so the runner handles it like any other failed command.
        /// </summary>
        public static CommandResult IncorrectSyntax() => Failure("Incorrect syntax");

        /// <summary>
        /// For example, "a.pfx" gives a Failure with the message "File 'a.pfx' does not exist".
        /// </summary>
        public static CommandResult FailureNoFile(string fileName) => Failure("File '" + fileName + "' does not exist");

        /// <summary>
        /// Counts as a Warning, not a Failure: the existing file is left as it is.
        /// </summary>
        public static CommandResult WarningFileAlreadyExists(string fileName) => Warning("File '" + fileName + "' already exists. No action taken");
    }
}
