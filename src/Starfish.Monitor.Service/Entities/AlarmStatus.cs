/*
 * The states an alarm can be in: open or closed.
 */
namespace Starfish.Monitor.Service.Entities
{
    public enum AlarmStatus
    {
        Open,
        Closed,
    }
}
