/*
 * Raises a low-space alarm for a drive when its fill percentage reaches the configured threshold
 * and clears it otherwise. Each message yields exactly one signal, either on or off, keyed by
 * drive name.
 */
using System.Collections.Generic;
using Starfish.Common.Probes.Drive;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Drive;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class DriveMessageHandler : BaseProbeMessageHandler<DriveMessage, DriveConfiguration>
  {
    protected override IEnumerable<Signal> Handle(string thumbprint, DriveMessage message)
    {
      var threshold = Configuration.DriveThreshold;
      // Reaching the threshold counts as over it: with a threshold of 90, a drive at 90 or 95
      // raises the alarm, while one at 89 clears it.
      if (message.PercentFull() >= threshold)
      {
        yield return new Signal(thumbprint, AlarmKey.DriveLow.Named(message.Name))
        {
          Source = message.Name,
          Short = string.Format("Drive '{0}' is over {1}% full.", message.Name, threshold),
          Message = string.Format("Drive '{0}' is over {1}% full. Currently at {2}%.", message.Name, threshold, message.PercentFull())
        };
      }
      // The complement of the check above, so one of the two branches always fires.
      if (message.PercentFull() < threshold)
      {
        yield return Signal.Off(thumbprint, AlarmKey.DriveLow.Named(message.Name));
      }
    }
  }
}
