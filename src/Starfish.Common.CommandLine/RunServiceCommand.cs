/*
 * Runs the service in the current process, interactively through AsConsole, or otherwise under the
 * Windows service control manager.
 */
using System;
using System.ServiceProcess;
using Starfish.Common;

namespace Starfish.Common.CommandLine
{
    public class RunServiceCommand : CommandBase
    {
        private readonly IWindowsService _service;

        public RunServiceCommand(IWindowsService service) : base("Run") => _service = service;

        public override CommandResult Execute(string[] args)
        {
            if (Environment.UserInteractive)
            {
                _service.AsConsole(args);
            }
            else
            {
                // ServiceBase.Run blocks until the service stops; the cast throws if the
                // implementation does not derive from ServiceBase, and the runner then reports a
                // failure.
                ServiceBase.Run((ServiceBase)_service);
            }

            return CommandResult.Success();
        }
    }
}
