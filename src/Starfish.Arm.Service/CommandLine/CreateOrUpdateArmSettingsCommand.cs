/*
 * Replaces the stored connection settings from two command-line arguments: the server and the
 * thumbprint its certificate is expected to have. The new pair is validated before anything is
 * written, so an invalid pair leaves the saved settings as they were.
 */
using Starfish.Common.CommandLine;

namespace Starfish.Arm.Service.CommandLine
{
    public class CreateOrUpdateArmSettingsCommand : CommandBase
    {
        private readonly ArmConfiguration _configuration;

        public CreateOrUpdateArmSettingsCommand(ArmConfiguration configuration) : base("CreateOrUpdateSettings", "Server ExpectedServerThumbprint")
        {
            _configuration = configuration;
        }

        public override CommandResult Execute(string[] args)
        {
            _configuration.Folders.MakeSureAppDataExists();
            // args[0] holds the command name itself, so exactly two parameters must follow;
            // "CreateOrUpdateSettings host thumbprint" gives a length of 3.
            if (args.Length != 3)
            {
                return CommandResult.IncorrectSyntax();
            }

            var settings = new ArmSettings {
                Server = args[1],
                ExpectedServerThumbprint = args[2]
            };

            if (!settings.Validate(out var error))
            {
                return CommandResult.Failure(error);
            }

            // The settings object is swapped as a whole and then persisted, so any setting not
            // assigned above takes its default.
            _configuration.Settings = settings;
            _configuration.SaveSettings();

            return CommandResult.Success();
        }
    }
}
