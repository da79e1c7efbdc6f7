/*
 * Starts the installed service named in the ServiceDescription, reapplying the restart-on-failure
 * setting first.
 */
using System;
using Starfish.Common.Update;

namespace Starfish.Common.CommandLine.WindowsService
{
    public class ServiceStartCommand : CommandBase
    {
        private readonly ServiceDescription _description;

        public ServiceStartCommand(ServiceDescription description) : base("Start") => _description = description;

        public override CommandResult Execute(string[] args)
        {
            try
            {
                var svc = new ServiceManager(_description.Name);
                svc.OnFailureStartAfter5Seconds2Times();
                svc.Start();

                return CommandResult.Success();
            }
            catch (Exception ex)
            {
                // An error from either call is returned as a failure message rather than thrown to
                // the runner.
                return CommandResult.Failure(ex.Message);
            }
        }
    }
}
