/*
 * Hosts the server that arms connect to and ties it to the info bus. Connection requests are
 * offered to the bus and then checked against the licensed arm limit. Every received message is
 * passed to all registered handlers. Whenever an arm or the alarm configuration changes, each
 * connected arm running this machine's version is sent the probe configuration for its labels.
 * Start must run before anything can be sent; until then configuration sends are skipped.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common;
using Starfish.Communication;
using Starfish.Communication.Http;
using Starfish.Communication.Messages;
using Starfish.Licensing;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Messages.Handlers;

namespace Starfish.Monitor.Service.Services.Messages
{
  public class MessageServer
  {
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(MessageServer));

    private readonly MonitorConfiguration _config;
    private readonly IInfoBus _bus;
    private readonly IEnumerable<ITeltarioMessageHandler> _teltarioMessageHandlers;

    private TeltarioServer _server;

    /// <summary>
    /// Stays null until the first alarm configuration event arrives.
    /// </summary>
    private AlarmConfigurationPack _configuration;
    /// <summary>
    /// Applies until a ValidLicense event supplies the licensed limit.
    /// </summary>
    private int _armLimit = 2;
    private readonly object _lock = new object();
    /// <summary>
    /// Replaced as a whole on each arm change, not edited in place.
    /// </summary>
    private List<Arm> _arms = new List<Arm>();

    public MessageServer(MonitorConfiguration config, IInfoBus bus, IEnumerable<ITeltarioMessageHandler> teltarioMessageHandlers)
    {
      _config = config;
      _bus = bus;
      _teltarioMessageHandlers = teltarioMessageHandlers;
      _bus.AlarmConfigurationChanged += HandleAlarmConfigurationChanged;
      _bus.ArmChanged += HandleArmChanged;
      _bus.DisconnectArmRequest += HandleDisconnectArmRequest;
      _bus.UpdateArmRequest += HandleUpdateArmRequest;
      _bus.ValidLicense += license => { _armLimit = license.ArmLimit; };
    }

    public void Start()
    {
      _server = new TeltarioServer(KnownPorts.StarfishMonitorTeltarioEndpoint, _config.ServerCertificate);
      // Both subscribers see the same args; the limit check runs second and can only refuse, never
      // re-admit.
      _server.CanSessionConnect += _bus.BroadcastCanArmConnect;
      _server.CanSessionConnect += HandleCanSessionConnect;
      _server.SessionConnected += info => _bus.BroadcastArmConnected(info.Thumbprint, info.MachineName);
      _server.SessionDisconnected += info => _bus.BroadcastArmDisconnected(info.Thumbprint);
      _server.MessageReceived += HandleMessage;
      _server.BrowserRequest += HandleBrowser;
      _server.Start();
    }

    public void Stop()
    {
      _server?.Stop();
    }

    private void HandleArmChanged(Arm arm)
    {
      lock (_lock)
      {
        // The arm's earlier entry is replaced, so the list holds one entry per thumbprint.
        var arms = new List<Arm>(_arms);
        arms.RemoveAll(x => x.Thumbprint == arm.Thumbprint);
        arms.Add(arm);
        _arms = arms;
      }
      // Sent outside the lock, and only to this arm.
      SendConfiguration(arm);
    }
    private void HandleAlarmConfigurationChanged(AlarmConfigurationPack configuration)
    {
      lock (_lock)
      {
        _configuration = configuration;
        // Every known arm is re-sent configuration while the lock is held.
        _arms.ForEach(SendConfiguration);
      }
    }

    private void SendConfiguration(Arm arm)
    {
      if (_server == null) return;
      try
      {
        // Arms that are offline or on a different version get nothing.
        if (arm.IsConnected && arm.MachineVersion == MachineInfo.GetVersionNumber())
        {
          var configurationForArm = _configuration.ForLabels(arm.Labels);
          var probeConfigurationPack = new ProbeConfigurationFactory().Create(configurationForArm);
          _server.Send(arm.Thumbprint, MessageFactory.CreateConfigurationMessage(probeConfigurationPack));
        }
      }
      catch (Exception ex)
      {
        // Any failure, including one while building the configuration, drops the arm's connection.
        _server.Disconnect(arm.Thumbprint);
        _log.WarnFormat("Sending configuration failed: {0}. Forcing disconnect.", ex);
      }
    }

    private void HandleCanSessionConnect(CanSessionConnectArgs args)
    {
      // With a limit of 2 and two clients already connected, a third session is refused.
      if (_server.GetClients().Count >= _armLimit)
      {
        args.CanConnect = false;
      }
    }

    private void HandleUpdateArmRequest(string thumbprint)
    {
      try
      {
        _server.Send(thumbprint, MessageFactory.CreateUpdateMessage("Starfish.Arm.Service.zip"));
      }
      catch (Exception ex)
      {
        _log.WarnFormat("Sending update failed: {0}.", ex);
        // Rethrown after logging, so the bus caller sees the failure.
        throw;
      }
    }

    private void HandleMessage(SessionInfo remote, TeltarioMessage teltarioMessage)
    {
      // Every handler gets every message and filters by type itself, so the handlers' order is the
      // order their effects happen in.
      foreach (var teltarioMessageHandler in _teltarioMessageHandlers)
      {
        teltarioMessageHandler.Handle(remote.Thumbprint, teltarioMessage);
      }
    }

    private static void HandleBrowser(HttpRequest request, HttpResponse response)
    {
      // Serves a plain status page at the root for GET requests; any other request gets a
      // not-found response.
      if (request.Verb == "GET" && request.FileName == "/")
      {
        response.Html("Starfish.Monitor is active, and accepting incoming messages.");
      }
      else
      {
        response.NotFound();
      }
    }
    private void HandleDisconnectArmRequest(string thumbprint)
    {
      _log.Info("Disconnecting arm " + thumbprint + ".");
      _server.Disconnect(thumbprint);
    }
  }
}
