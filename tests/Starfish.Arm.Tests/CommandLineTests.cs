/*
 * Runs the arm's command-line commands through a CommandLineRunner, with the client certificate
 * and settings file placed in a TestMonitor folder. Process returns 0 when a command succeeds and
 * -1 when it rejects its arguments. The OpenPorts test puts the stubs bin folder first on PATH and
 * captures Console.Out to read the warning printed on the second run.
 */
using System;
using System.IO;
using Autofac;
using Newtonsoft.Json;
using Starfish.Arm.Service;
using Starfish.Arm.Service.CommandLine;
using Starfish.Common.CommandLine;
using Xunit;

namespace Starfish.Arm.Tests
{
    /// <summary>
    /// The arm's own commands, registered as Program registers them, with its files in a test folder.
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        private readonly TestMonitor _monitor = new TestMonitor();
        private readonly ArmConfiguration _config = Bootstrapper.Initialize().Resolve<ArmConfiguration>();
        private readonly CommandLineRunner _runner = new CommandLineRunner();

        public CommandLineTests()
        {
            // Moves the files the commands write into the monitor's folder, so File.Exists and the
            // file reads below see only this test's output.
            _config.ClientCertificateFile = Path.Combine(_monitor.Folder, "arm.pfx");
            _config.SettingsFile = Path.Combine(_monitor.Folder, "Settings.json");
            _runner.Register(new PrintHelpCommand(_runner));
            _runner.Register(new CreateArmCertificateCommand(_config));
            _runner.Register(new CreateOrUpdateArmSettingsCommand(_config));
            // The firewall rule is named after the second argument, Starfish.Arm.Test, as the last
            // test's expected warning shows.
            _runner.Register(new OpenPortsCommand(new ServiceDescription("x", "Starfish.Arm.Test", "d")));
        }

        [Fact]
        public void CreateCertificate_WritesThePfxOnce()
        {
            Assert.Equal(0, _runner.Process(new[] {"-CreateCertificate"}));
            var written = File.ReadAllBytes(_config.ClientCertificateFile);

            // -cc is the short form of -CreateCertificate. Identical bytes show that the second
            // run left the existing pfx alone instead of writing a new certificate.
            Assert.Equal(0, _runner.Process(new[] {"-cc"}));
            Assert.Equal(written, File.ReadAllBytes(_config.ClientCertificateFile));
        }

        [Fact]
        public void CreateOrUpdateSettings_SavesOnlyValidSettings()
        {
            // A missing thumbprint and "XYZ", which is not 40 hexadecimal digits, both give -1 and
            // leave no settings file behind.
            Assert.Equal(-1, _runner.Process(new[] {"-CreateOrUpdateSettings", "127.0.0.1:1"}));
            Assert.Equal(-1, _runner.Process(new[] {"-CreateOrUpdateSettings", "127.0.0.1:1", "XYZ"}));
            Assert.False(File.Exists(_config.SettingsFile));

            Assert.Equal(0, _runner.Process(new[] {"-CreateOrUpdateSettings", "127.0.0.1:" + _monitor.Port, _monitor.Thumbprint}));
            var saved = JsonConvert.DeserializeObject<ArmSettings>(File.ReadAllText(_config.SettingsFile));
            Assert.Equal(_monitor.Port, saved.GetServerPort());
            Assert.Equal(_monitor.Thumbprint, saved.ExpectedServerThumbprint);
        }

        [Fact]
        public void OpenPorts_AddsTheRuleOnceThenWarns()
        {
            Environment.SetEnvironmentVariable("STARFISH_STUBS_STATE", Path.Combine(_monitor.Folder, "state"));
            // The first ".." cancels the assembly's file name, so the stubs folder is looked for
            // five folders above the one holding the test assembly.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(_monitor.GetType().Assembly.Location, "../../../../../../stubs/bin")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            var output = new StringWriter();
            var before = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, _runner.Process(new[] {"-OpenPorts"}));
                Assert.Equal(0, _runner.Process(new[] {"-OpenPorts"}));
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests
                // writing into this StringWriter.
                Console.SetOut(before);
            }

            // Carriage returns are removed so that Windows line endings still match. The second
            // run returns 0 as well, only warning that the rule exists.
            Assert.Contains("Warning:\n\tFirewall rule named 'Starfish.Arm.Test' already exists.", output.ToString().Replace("\r", ""));
        }

        public void Dispose() => _monitor.Dispose();
    }
}
