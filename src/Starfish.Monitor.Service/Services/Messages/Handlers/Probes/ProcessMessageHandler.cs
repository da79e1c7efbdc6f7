/*
 * Checks each process named in the configuration against the running processes reported in a
 * message. It raises an alarm when a process stops and clears it when it runs again, emitting only
 * on a change of state per process name.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.Process;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Process;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class ProcessMessageHandler : BaseProbeMessageHandler<ProcessMessage, ProcessConfiguration>
  {
    private readonly SafeDictionary<string, bool?> _previous = new SafeDictionary<string, bool?>();
    
    protected override IEnumerable<Signal> Handle(string thumbprint, ProcessMessage message)
    {
      // Iterates the configured names, not the message contents, so processes that are not
      // configured never produce signals.
      foreach (var name in Configuration.ExpectedToRun)
      {
        var process = name.Name;
        var isRunning = message.IsRunning(process);
        // A process not yet seen compares against null, so its first check always emits.
        if (isRunning != _previous[process])
        {
          if (isRunning)
          {
            yield return Signal.Off(thumbprint, AlarmKey.ProcessNotRunning.Named(process));
          }
          else
          {
            yield return new Signal(thumbprint, AlarmKey.ProcessNotRunning.Named(process))
            {
              Source = process,
              Short = "'" + process + "' is not running.",
              Message = "Process '" + process + "'" + name.Description.InParenthesis() + " is not running."
            };
          }
        }
        // Stored every time, so the same state on the next message emits nothing.
        _previous[process] = isRunning;
      }
    }

    /// <summary>
    /// The state memory is cleared here, so after a configuration change each process emits its
    /// current state once.
    /// </summary>
    protected override void SetNewConfiguration(ProcessConfiguration configuration)
    {
      base.SetNewConfiguration(configuration);
      _previous.Clear();
    }
  }
}
