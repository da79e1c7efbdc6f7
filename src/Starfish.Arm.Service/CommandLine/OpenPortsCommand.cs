/*
 * Adds a firewall rule for this service, named after the service description's name. When the
 * configurator reports that a rule with that name is already there, it returns a warning rather
 * than a failure.
 */
using Starfish.Common.CommandLine;
using Starfish.Common.Firewall;

namespace Starfish.Arm.Service.CommandLine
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
            var configurator = new FirewallConfigurator();
            // A false result is read as "rule already exists", and nothing is changed in that
            // case.
            if (configurator.OpenPortsForStarfishArmService(_description.Name) == false)
            {
                return CommandResult.Warning($"Firewall rule named '{_description.Name}' already exists. No action taken.");
            }

            return CommandResult.Success();
        }
    }
}
