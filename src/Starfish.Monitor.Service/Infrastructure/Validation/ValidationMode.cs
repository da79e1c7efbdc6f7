/*
 * The two validation modes: FirstInvalid and All.
 */
namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public enum ValidationMode
    {
        FirstInvalid,
        All
    }
}
