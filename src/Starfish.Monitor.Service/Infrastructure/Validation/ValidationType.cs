/*
 * Severity of a validation result: Error or Warning.
 */
namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public enum ValidationType
    {
        Error,
        Warning
    }
}
