/*
 * Watches configured files and raises an alarm when a file was not modified within its interval,
 * clearing it once it is. A signal goes out only when a file's state differs from the one last
 * recorded, and that memory is wiped whenever a new configuration is applied.
 */
using System.Collections.Generic;
using System.IO;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class FileIsModifiedMessageHandler : BaseProbeMessageHandler<FileIsModifiedMessage, FileIsModifiedConfiguration>
  {
    /// <summary>
    /// Last known modified state per file path; a path not yet seen reads as null.
    /// </summary>
    private readonly SafeDictionary<string, bool?> _previous = new SafeDictionary<string, bool?>();
    
    protected override IEnumerable<Signal> Handle(string thumbprint, FileIsModifiedMessage message)
    {
      var filePath = message.Name;
      // Files that are not in the configuration are ignored and leave no state behind.
      var fileToWatchIfModified = Configuration.Find(filePath);
      if (fileToWatchIfModified != null)
      {
        // With Created at 12:00 UTC and a one-hour interval, a LastModified of 11:30 counts as
        // modified and 10:30 does not. A missing file never counts as modified.
        var isModified = message.Exists && message.LastModified.ToUniversalTime() > message.Created.ToUniversalTime() - fileToWatchIfModified.IntervalTime;
        // The first message for a path compares against null, so it always emits a signal.
        if (isModified != _previous[filePath])
        {
          if (isModified)
          {
            yield return Signal.Off(thumbprint, AlarmKey.FileIsModified.Named(filePath));
          }
          else
          {
            yield return new Signal(thumbprint, AlarmKey.FileIsModified.Named(filePath))
            {
              Short = "'" + Path.GetFileName(filePath) + "' was not modified.",
              Message = "'" + filePath + "' was not modified, during the specified interval."
            };
          }
        }
        // Recorded on every message, so only a later change of state emits again.
        _previous[filePath] = isModified;
      }
    }

    protected override void SetNewConfiguration(FileIsModifiedConfiguration configuration)
    {
      base.SetNewConfiguration(configuration);
      // Clearing makes the next message for each file re-emit its current state under the new
      // settings.
      _previous.Clear();
    }
  }
}
