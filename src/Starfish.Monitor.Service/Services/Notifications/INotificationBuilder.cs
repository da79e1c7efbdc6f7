/*
 * Contract that turns an Alarm into a Notification object.
 */
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.Services.Notifications
{
    public interface INotificationBuilder
    {
		// create notification
        Notification Create(Alarm alarm);
    }
}
