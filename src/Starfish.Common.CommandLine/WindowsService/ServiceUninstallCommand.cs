/*
 * Stops the service named in the ServiceDescription and then deletes it.
 */
using Starfish.Common.Update;

namespace Starfish.Common.CommandLine.WindowsService
{
    public class ServiceUninstallCommand : CommandBase
    {
        private readonly ServiceDescription _description;

        public ServiceUninstallCommand(ServiceDescription description) : base("Uninstall") => _description = description;

        public override CommandResult Execute(string[] args)
        {
            // There is no local catch, so an exception from Stop skips Delete and reaches
            // CommandLineRunner.Process, which logs it and reports a failure.
            var svc = new ServiceManager(_description.Name);
            svc.Stop();
            svc.Delete();

            return CommandResult.Success();
        }
    }
}
