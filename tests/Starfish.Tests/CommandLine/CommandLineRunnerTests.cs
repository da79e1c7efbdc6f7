/*
 * Exercises CommandLineRunner with the certificate, SSL-binding, service and app-data commands
 * registered. Run swaps Console.Out for a StringWriter around Process and restores it in finally,
 * so each call returns the exit code together with all printed text. The tests expect 0 on success
 * and -1 for unknown, ambiguous or failing commands. For an unmatched name, help is printed before
 * the error; a Syntax block appears only when a matched command fails. Several tests change the
 * host machine: they write to the LocalMachine certificate store, create netsh SSL bindings, and
 * create or delete app-data folders.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common;
using Starfish.Common.CertificateGeneration;
using Starfish.Common.CommandLine;
using Starfish.Common.CommandLine.Certificates;
using Starfish.Common.CommandLine.WindowsService;
using Starfish.Common.Infrastructure;
using Starfish.Common.Shell;
using Xunit;

namespace Starfish.Tests.CommandLine
{
    public class CommandLineRunnerTests
    {
        /// <summary>
        /// This app id is passed to the SSL binding, and the binding test looks for the same string
        /// in the netsh output.
        /// </summary>
        private const string AppId = "5e7a4a8e-1f0b-4c1e-9a43-1c8f0ab2d6a1";

        /// <summary>
        /// Every certificate command gets the same file path, so ShowCertificate, and
        /// UseSslCertificate without an argument, read the file this runner was built with. Both
        /// SSL commands use the monitor UI SSL port.
        /// </summary>
        private static CommandLineRunner CreateRunner(string certificateFile, ServiceDescription description)
        {
            var runner = new CommandLineRunner();
            runner.Register(new PrintHelpCommand(runner));
            runner.Register(new ShowCertificateCommand(certificateFile));
            runner.Register(new InstallCertificateCommand(certificateFile));
            runner.Register(new DeleteSslCertificateCommand(KnownPorts.StarfishMonitorUIOverSSL));
            runner.Register(new UseSslCertificateCommand(certificateFile, KnownPorts.StarfishMonitorUIOverSSL, AppId));
            runner.Register(new ServiceStartCommand(description));
            runner.Register(new ServiceStopCommand(description));
            runner.Register(new RemoveAppDataFolderCommand(description));
            return runner;
        }

        /// <summary>
        /// Console.Out is process-wide. Restoring it in finally keeps an exception thrown by
        /// Process from leaving the console redirected for later tests.
        /// </summary>
        private static (int Code, string Output) Run(CommandLineRunner runner, params string[] args)
        {
            var before = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (runner.Process(args), output.ToString());
            }
            finally
            {
                Console.SetOut(before);
            }
        }

        /// <summary>
        /// Builds a default runner from a fresh temp .pfx path and a throwaway service description.
        /// Nothing is generated at that path here.
        /// </summary>
        private static CommandLineRunner CreateRunner() => CreateRunner(TestEnvironment.TempFile(".pfx"), new ServiceDescription("x", "Starfish.Test", "d"));

        [Fact]
        public void Help_lists_every_command_and_succeeds()
        {
            var (code, output) = Run(CreateRunner(), "-Help");

            Assert.Equal(0, code);
            // Help is expected to show each command's argument syntax next to its name. The
            // absence of "Syntax:" separates plain help from the output of a failing matched
            // command.
            Assert.Contains("-UseSslCertificate [CertificatePath|CertificateThumbprint]", output);
            Assert.Contains("-RemoveAppDataFolder", output);
            Assert.DoesNotContain("Syntax:", output);
        }

        [Theory]
        [InlineData("-Nothing", "Unknown command.")]
        [InlineData("", "Unknown command.")]
        [InlineData("-st", "Many commands matched: Start, Stop")]
        public void Unknown_or_ambiguous_command_prints_help_then_fails(string command, string message)
        {
            var (code, output) = Run(CreateRunner(), command);

            Assert.Equal(-1, code);
            // The command listing must appear before the error message. The full output is passed
            // as the assertion's message.
            Assert.True(output.IndexOf("Commands:") < output.IndexOf(message), output);
            Assert.DoesNotContain("Syntax:", output);
        }

        [Fact]
        public void No_argument_is_an_unknown_command()
        {
            // Process is called with no arguments at all and must fail the same way as an unknown
            // command.
            Assert.Equal(-1, Run(CreateRunner()).Code);
        }

        [Fact]
        public void Abbreviation_runs_the_one_matching_command()
        {
            // The doubled dash is still accepted, and "radf" takes a prefix of each word of
            // RemoveAppDataFolder in order.
            var (code, output) = Run(CreateRunner(), "--radf");

            Assert.Equal(0, code);
            Assert.Contains("\tRemoveAppDataFolder", output);
        }

        [Fact]
        public void ShowCertificate_prints_the_generated_thumbprint_and_fails_without_file()
        {
            var file = TestEnvironment.TempFile(".pfx");
            var runner = CreateRunner(file, new ServiceDescription("x", "Starfish.Test", "d"));

            // No certificate exists at the path yet, so the command is expected to fail and print
            // the quoted path.
            var missing = Run(runner, "-ShowCertificate");
            Assert.Equal(-1, missing.Code);
            Assert.Contains("'" + file + "' does not exist", missing.Output);

            // The certificate is generated at the same path after the runner was built, and the
            // same runner then succeeds. The file is therefore read when the command executes.
            var thumbprint = new StarfishCertificateGenerator().GenerateSelfSignedMonitorCertificate(file);
            var (code, output) = Run(runner, "-ShowCertificate");

            Assert.Equal(0, code);
            Assert.Contains("Thumbprint = " + thumbprint, output);
        }

        [Fact]
        public void InstallCertificate_puts_the_pfx_in_the_machine_store()
        {
            var file = TestEnvironment.TempFile(".pfx");
            var thumbprint = new StarfishCertificateGenerator().GenerateSelfSignedArmCertificate(file);

            // The certificate path is passed as an argument here, not the file given to
            // CreateRunner.
            var (code, output) = Run(CreateRunner(), "-InstallCertificate", file);

            Assert.Equal(0, code);
            Assert.Contains("Certificate Thumbprint = " + thumbprint + " installed.", output);
            // Opens the LocalMachine My store read-only. The installed certificate stays there
            // after the test.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            Assert.NotEmpty(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            store.Close();
        }

        [Fact]
        public void UseSslCertificate_binds_the_port_and_DeleteSslCertificate_removes_it()
        {
            TestEnvironment.UseStubs();
            var file = TestEnvironment.TempFile(".pfx");
            var thumbprint = new StarfishCertificateGenerator().GenerateSelfSignedMonitorCertificate(file);
            var runner = CreateRunner(file, new ServiceDescription("x", "Starfish.Test", "d"));

            // Without an argument the command uses the runner's own certificate file. Given the
            // path explicitly, it must succeed again even though a binding now exists.
            Assert.Equal(0, Run(runner, "-UseSslCertificate").Code);
            Assert.Equal(0, Run(runner, "-UseSslCertificate", file).Code);
            // Checks the real netsh listing, which must contain the wildcard address with the SSL
            // port, the certificate's thumbprint and the app id.
            var shown = ShellCommand.Run("netsh", "http show sslcert").Output;
            Assert.Contains("0.0.0.0:" + KnownPorts.StarfishMonitorUIOverSSL, shown);
            Assert.Contains(thumbprint, shown);
            Assert.Contains(AppId, shown);

            Assert.Equal(0, Run(runner, "-DeleteSslCertificate").Code);
            Assert.DoesNotContain(thumbprint, ShellCommand.Run("netsh", "http show sslcert").Output);
        }

        [Fact]
        public void UseSslCertificate_fails_on_a_thumbprint_that_is_nowhere_and_prints_syntax()
        {
            TestEnvironment.UseStubs();

            // The argument is neither an existing file nor a thumbprint in the store, so both
            // lookups fail and the command's syntax is printed with the error.
            var (code, output) = Run(CreateRunner(), "-UseSslCertificate", "00FF");

            Assert.Equal(-1, code);
            Assert.Contains("Neither file nor certificate with specified thumbprint '00FF' found.", output);
            Assert.Contains("Syntax:", output);
        }

        [Fact]
        public void RemoveAppDataFolder_deletes_the_folder_and_its_files()
        {
            // A unique service name per run means the app-data folder is new, so deleting it
            // cannot remove data under another name.
            var description = new ServiceDescription("x", "Starfish.Test." + Guid.NewGuid().ToString("N"), "d");
            var folders = new CommonFolders(description.Name);
            folders.MakeSureAppDataExists();
            File.WriteAllText(Path.Combine(folders.AppData, "settings.json"), "{}");

            Assert.Equal(0, Run(CreateRunner(TestEnvironment.TempFile(".pfx"), description), "-RemoveAppDataFolder").Code);
            Assert.False(Directory.Exists(folders.AppData));
        }

        /// <summary>
        /// A minimal command whose Execute always throws, used to check how the runner reports
        /// exceptions.
        /// </summary>
        private class ThrowingCommand : CommandBase
        {
            public ThrowingCommand() : base("Throw", "Argument") { }

            public override CommandResult Execute(string[] args) => throw new InvalidOperationException("Broken");
        }

        [Fact]
        public void A_command_that_throws_fails_with_its_message_and_syntax()
        {
            var runner = new CommandLineRunner();
            runner.Register(new ThrowingCommand());

            var (code, output) = Run(runner, "-Throw");

            Assert.Equal(-1, code);
            // Carriage returns are stripped so the check does not depend on the platform newline.
            // The exception message and the command's syntax are each expected tab-indented on the
            // line after their heading.
            Assert.Contains("Failure:\n\tBroken", output.Replace("\r", ""));
            Assert.Contains("Syntax:\n\t-Throw Argument", output.Replace("\r", ""));
        }
    }
}
