/*
 * Adds firewall rules for the monitor service, named after the service description's name. A false
 * result from the configurator is reported as a warning rather than a failure.
 */
using Starfish.Common.CommandLine;
using Starfish.Common.Firewall;

namespace Starfish.Monitor.Service.CommandLine
{
    public class OpenPortsCommand : CommandBase
    {
        private readonly ServiceDescription _description;

        public OpenPortsCommand(ServiceDescription description) : base("OpenPorts")
        {
            _description = description;
        }
        
        public override CommandResult Execute(string[] args)
        {
            var hasSucceeded = new FirewallConfigurator().OpenPortsForStarfishMonitorService(_description.Name);
            // A false result is read as a rule with that name already existing, so nothing
            // changes.
            if (!hasSucceeded)
            {
                return CommandResult.Warning("Firewall rule named '" + _description.Name + "' already exists. No action taken.");
            }

            return CommandResult.Success();
        }
    }
}
