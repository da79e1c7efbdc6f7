using System;
using System.Net.Http;
using Autofac;
using Microsoft.Owin.Hosting;
using Starfish.Common;
using Starfish.Monitor.Service;
using Starfish.Monitor.Service.Web;

namespace Starfish.Monitor.Tests.Web
{
    /// <summary>
    /// The monitor's web app as MonitorService.OnStart starts it after the startup checks: the container from the
    /// Bootstrapper (its configuration pointed at a test database) and WebAppStartup on the service's URLs.
    /// </summary>
    public sealed class MonitorWebApp : IDisposable
    {
        private readonly IDisposable _webApp;

        public MonitorWebApp()
        {
            // The Bootstrapper configures the static mapper, which the service does once per process.
            AutoMapper.Mapper.Reset();
            var container = Container = Bootstrapper.Initialize();
            container.Resolve<MonitorConfiguration>().DataBaseFile = Database.Configuration.DataBaseFile;

            var urls = new StartOptions();
            urls.Urls.Add($"http://*:{KnownPorts.StarfishMonitorUI}");
            urls.Urls.Add($"https://*:{KnownPorts.StarfishMonitorUIOverSSL}");
            _webApp = WebApp.Start(urls, app => new WebAppStartup(container).Configure(app));
        }

        public IContainer Container { get; }

        /// <summary>Not created until a test initializes it.</summary>
        public TestDatabase Database { get; } = new TestDatabase();

        public HttpClient Client { get; } = new HttpClient(new HttpClientHandler { UseProxy = false })
        {
            BaseAddress = new Uri($"http://localhost:{KnownPorts.StarfishMonitorUI}/"),
            // Hashing a password takes minutes under the emulated x86_64 Mono that runs the database tests on aarch64.
            Timeout = TimeSpan.FromMinutes(30)
        };

        public void Dispose()
        {
            _webApp.Dispose();
            Client.Dispose();
            Database.Dispose();
        }
    }
}
