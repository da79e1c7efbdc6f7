/*
 * Runs the service's link to the monitor. Start opens a Teltario client to the configured server,
 * a small HTTP status page and the probe runner; Stop shuts all three down. Incoming messages are
 * fanned out to every registered handler, and configuration packs arriving on the info bus go to
 * the runner. A disconnect publishes a null pack through that same path, and each new session
 * begins with a hello message to the server.
 */
using System.Collections.Generic;
using log4net;

using Starfish.Communication.Messages;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Arm.Service.Services.Messages.Handlers;
using Starfish.Arm.Service.Services.Probes;
using Starfish.Communication;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Messages;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Messages
{
    public class MessageClient
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MessageClient));

        private readonly ArmConfiguration _config;
        private readonly IProbeSettingsService _probeSettingsService;
        private readonly IInfoBus _bus;

        /// <summary>
        /// These are created in Start, not in the constructor, so Stop and the event handlers
        /// depend on Start having run first.
        /// </summary>
        private TeltarioClient _client;
        private ProbeRunner _runner;
        private SimpleHttpServer _http;

        private readonly IEnumerable<ITeltarioMessageHandler> _teltarioMessageHandlers;
        private readonly IEnumerable<IProbe> _probes;

        public MessageClient(ArmConfiguration config, IProbeSettingsService probeSettingsService, IInfoBus bus, IEnumerable<ITeltarioMessageHandler> teltarioMessageHandlers, IEnumerable<IProbe> probes)
        {
            _config = config;
            _probeSettingsService = probeSettingsService;
            _bus = bus;
            _teltarioMessageHandlers = teltarioMessageHandlers;
            _probes = probes;

            // The subscription is made at construction, but the handler uses _runner, which exists
            // only after Start has created it.
            _bus.ConfigurationUpdate += HandleConfigurationUpdate;
        }

        public void Start()
        {
            // When the settings give no port, the monitor's well-known Teltario endpoint port is
            // used.
            _client = new TeltarioClient(_config.Settings.GetServerName(), _config.Settings.GetServerPort() ?? KnownPorts.StarfishMonitorTeltarioEndpoint, _config.ClientCertificate);
            _client.SetTrust(_config.Settings.ExpectedServerThumbprint);
            _client.SessionConnected += HandleSessionConnected;
            _client.SessionDisconnected += HandleSessionDisconnected;
            _client.MessageReceived += HandleMessage;
            _client.Start();

            _http = new SimpleHttpServer(KnownPorts.StarfishArmUI);
            // The status page renders the text returned by the Status callback below.
            _http.Start(Status);

            _runner = new ProbeRunner(_client, _probes, _probeSettingsService);
            _runner.Start();
        }

        public void Stop()
        {
            _client.Stop();
            _runner.Stop();
            _http.Stop();
        }

        private void HandleSessionConnected(SessionInfo sessionInfo)
        {
            var message = new JsonMessage {MessageType = StarfishMessageType.ArmHelloMessage.Name};
            message.SetValue(new ArmHelloMessage());

            _client.Send(message);
        }

        /// <summary>
        /// Publishing null through the bus, rather than calling the runner directly, passes the
        /// cleared configuration to every bus subscriber, including HandleConfigurationUpdate.
        /// </summary>
        private void HandleSessionDisconnected(SessionInfo sessionInfo)
        {
            _bus.OnConfigurationUpdate(null);
        }

        private void HandleConfigurationUpdate(ProbeConfigurationPack config)
        {
            _runner.UpdateConfiguration(config);
        }

        /// <summary>
        /// Every handler sees every message and filters by type on its own, so supporting a new
        /// message type means registering another handler.
        /// </summary>
        private void HandleMessage(SessionInfo remote, TeltarioMessage teltarioMessage)
        {
            foreach (var handler in _teltarioMessageHandlers)
            {
                handler.Handle(teltarioMessage);
            }
        }

        /// <summary>
        /// Serves the HTTP status page and reads the live connection flag on each request.
        /// </summary>
        private string Status()
        {
            return $"Arm is {(_client.IsConnected ? "connected" : "not connected")}.";
        }
    }
}
