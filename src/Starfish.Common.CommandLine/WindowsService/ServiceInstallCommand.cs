/*
 * Installs or updates the Windows service from the ServiceDescription and then starts it. The
 * service is stopped, created or reconfigured with the binary path and description, set to restart
 * after failures, and started.
 */
using System;
using Starfish.Common.Update;

namespace Starfish.Common.CommandLine.WindowsService
{
    public class ServiceInstallCommand : CommandBase
    {
        private readonly ServiceDescription _description;

        public ServiceInstallCommand(ServiceDescription description) : base("Install") => _description = description;

        public override CommandResult Execute(string[] args)
        {
            try
            {
                var svc = new ServiceManager(_description.Name);
                svc.Stop();
                svc.CreateOrReconfigure(_description.BinPath, _description.Description);
                svc.OnFailureStartAfter5Seconds2Times();
                svc.Start();

                return CommandResult.Success();
            }
            catch (Exception ex)
            {
                // An error from any step is reported as a failure with its message, and the steps
                // after the failing one do not run.
                return CommandResult.Failure(ex.Message);
            }
        }
    }
}
