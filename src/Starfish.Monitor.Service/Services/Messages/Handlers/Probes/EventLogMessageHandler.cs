/*
 * Raises an event log alarm for every event log message it receives, keyed by the event's source.
 * It never clears the alarm, and it carries the event text as raw data.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class EventLogMessageHandler : BaseProbeMessageHandler<EventLogMessage, EventLogConfiguration>
  {
    protected override IEnumerable<Signal> Handle(string thumbprint, EventLogMessage message)
    {
      // The alarm is named by source, so errors from different sources become separate alarms.
      var signal = new Signal(thumbprint, AlarmKey.EventLogError.Named(message.Source));
      signal.Short = "'" + message.Source + "' event log error.";
      signal.Message = "'" + message.Log + "/" + message.Source + "' reported an event log error on " + message.EntryCreated.FormatDateTime() + ".";
      signal.Source = message.Source;
      signal.Raw = message.Message;
      // The event text goes into Raw and is flagged for comparison, so entries from the same
      // source can be told apart by their text.
      signal.NeedsRawComparison = true;
      yield return signal;
    }
  }
}
