using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using Microsoft.Owin.Hosting;
using Starfish.Common;
using Starfish.Monitor.Service;
using Starfish.Monitor.Service.Web;
using Starfish.Monitor.Tests.Services;

namespace Starfish.Monitor.Tests.Web
{
    /// <summary>
    /// The monitor's web app as MonitorService.OnStart starts it after the startup checks: the container from the
    /// Bootstrapper (its configuration pointed at a test database) and WebAppStartup on the service's URLs.
    /// </summary>
    public sealed class MonitorWebApp : IDisposable
    {
        private readonly IDisposable _webApp;
        private readonly bool _bound;

        public MonitorWebApp()
        {
            // The Bootstrapper configures the static mapper, which the service does once per process.
            AutoMapper.Mapper.Reset();
            var container = Container = Bootstrapper.Initialize();
            container.Resolve<MonitorConfiguration>().DataBaseFile = Database.Configuration.DataBaseFile;

            string thumbprint;
            (_bound, thumbprint) = BindCertificate(KnownPorts.StarfishMonitorUIOverSSL);
            Client = new HttpClient(new HttpClientHandler { UseProxy = false, ServerCertificateCustomValidationCallback = (m, x, c, e) => x.Thumbprint == thumbprint })
            {
                BaseAddress = new Uri($"https://localhost:{KnownPorts.StarfishMonitorUIOverSSL}/"),
                // Hashing a password takes minutes under the emulated x86_64 Mono that runs the database tests on aarch64.
                Timeout = TimeSpan.FromMinutes(30)
            };

            var options = new StartOptions();
            options.Urls.Add($"http://*:{KnownPorts.StarfishMonitorUI}");
            options.Urls.Add($"https://*:{KnownPorts.StarfishMonitorUIOverSSL}");
            _webApp = WebApp.Start(options, app => new WebAppStartup(container).Configure(app));
        }

        public IContainer Container { get; }

        /// <summary>Not created until a test initializes it.</summary>
        public TestDatabase Database { get; } = new TestDatabase();

        /// <summary>Over https, where the token is issued.</summary>
        public HttpClient Client { get; }

        /// <summary>
        /// Under Mono, HttpListener serves https with the certificate that httpcfg binds to the port, as the README binds it:
        /// binds the monitor's test certificate unless one is bound; answers whether it did and the served certificate's thumbprint.
        /// </summary>
        internal static (bool, string) BindCertificate(int port)
        {
            var bound = Httpcfg($"-add -port {port} -p12 {MonitorServers.Certificates[0].Value} -pwd \"\"");
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener", port + ".cer");
            return (bound, new X509Certificate2(file).Thumbprint);
        }

        internal static bool Httpcfg(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("httpcfg", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        public void Dispose()
        {
            _webApp.Dispose();
            if (_bound)
                Httpcfg($"-del -port {KnownPorts.StarfishMonitorUIOverSSL}");
            Client.Dispose();
            Database.Dispose();
        }
    }
}
