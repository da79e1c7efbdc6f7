/*
 * The three outcomes a command can report, from best to worst.
 */
namespace Starfish.Common.CommandLine
{
    public enum CommandStatus
    {
        Success,
        Warning,
        Failure
    }
}
