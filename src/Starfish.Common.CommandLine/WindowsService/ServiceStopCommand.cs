/*
 * Stops the service named in the ServiceDescription, reporting success or a failure that carries
 * the exception message.
 */
using System;
using Starfish.Common.Update;

namespace Starfish.Common.CommandLine.WindowsService
{
    public class ServiceStopCommand : CommandBase
    {
        private readonly ServiceDescription _description;

        public ServiceStopCommand(ServiceDescription description) : base("Stop") => _description = description;

        public override CommandResult Execute(string[] args)
        {
            try
            {
                var svc = new ServiceManager(_description.Name);
                svc.Stop();

                return CommandResult.Success();
            }
            catch (Exception ex)
            {
                return CommandResult.Failure(ex.Message);
            }
        }
    }
}
