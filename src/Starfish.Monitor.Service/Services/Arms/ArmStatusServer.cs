/*
 * Tracks the connection state of arms, keyed by certificate thumbprint, and raises or clears
 * alarms about them. Bus events drive the handlers, which each open a fresh context, update the
 * matching Arm row and save; connect and hello changes are broadcast back. A background thread
 * started by Start wakes every 20 seconds, refreshes two time thresholds and runs six rules over
 * every arm. Each rule only broadcasts disconnect requests or alarm signals and never saves. Stop
 * ends the loop after the current pass.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Communication;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;

namespace Starfish.Monitor.Service.Services.Arms
{
    public class ArmStatusServer
    {
        private readonly IInfoBus _bus;
        private readonly IContextFactory _cf;
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private bool _stop;
        private Thread _thread;
        /// <summary>
        /// Checks are held back until the thresholds move past this moment, so arms are not judged
        /// on data written before this server began watching.
        /// </summary>
        private DateTime _serverStartTime;
        /// <summary>
        /// Both thresholds are set only by NoteCurrentTime and read by the rule methods.
        /// _veryRecentPast is 2.5 minutes before now and _recentPast is 5 minutes before now, so
        /// the rules depend on NoteCurrentTime having run first.
        /// </summary>
        private DateTime _veryRecentPast;
        private DateTime _recentPast;

        public ArmStatusServer(IInfoBus bus, IContextFactory cf)
        {
            _bus = bus;
            _cf = cf;
            _bus.CanArmConnect += HandleCanArmConnect;
            _bus.ArmConnected += HandleArmConnected;
            _bus.ArmDisconnected += HandleArmDisconnected;
            _bus.HelloReceived += HandleHelloReceived;
            _bus.HeartbeatReceived += HandleHeartbeatReceived;
        }

        public void Start()
        {
            _serverStartTime = Clock.UtcNow;
            _thread = new Thread(() =>
                {
                    do
                    {
                        NoteCurrentTime();
                        // Skips checks for the first 2.5 minutes. If Start ran at time T, the
                        // first check happens on the first 20-second wake-up after T plus 2:30.
                        if (_veryRecentPast > _serverStartTime)
                        {
                            Check();
                        }
                        // Waits at most 20 seconds. Stop sets the event so the loop sees _stop
                        // without waiting out the timeout.
                        _wakeUp.WaitOne(TimeSpan.FromSeconds(20));
                    } while (!_stop);
                });
            _thread.Start();
        }

        internal void NoteCurrentTime()
        {
            _recentPast = Clock.UtcNow.AddMinutes(-5);
            _veryRecentPast = Clock.UtcNow.AddSeconds(-2.5 * 60);
        }

        public void Stop()
        {
            _stop = true;
            _wakeUp.Set();
        }

        private void HandleCanArmConnect(CanSessionConnectArgs args)
        {
            using (var context = _cf.GetContext())
            {
                // First throws when no ServerConfiguration row exists. When the server is not
                // locked, CanConnect is left as the caller set it.
                if (context.Configurations.OfType<ServerConfiguration>().First().IsLocked)
                {
                    // A locked server rejects only thumbprints it has never recorded, so known
                    // arms may still connect.
                    if (!context.Arms.Any(x => x.Thumbprint == args.Remote.Thumbprint))
                    {
                        args.CanConnect = false;
                    }
                }
            }
        }

        private void HandleArmConnected(string thumbprint, string machineName)
        {
            using (var context = _cf.GetContext())
            {
                var arm = context.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == thumbprint);
                if (arm == null)
                {
                    // A first-time arm is saved on its own, then given the default label and a
                    // system label named after its machine. The later SaveChanges stores those
                    // label links together with the connection fields.
                    arm = new Arm { Thumbprint = thumbprint };
                    context.Arms.Add(arm);
                    context.SaveChanges();
                    var defaultLabel = context.LabelRepository.FindDefault();
                    var systemLabel = context.LabelRepository.FindOrCreateSystem(machineName);

                    arm.Labels.Add(defaultLabel);
                    arm.Labels.Add(systemLabel);
                }
                arm.MachineName = machineName;
                // The version stays cleared until a hello reports it, so ArmOutdated raises its
                // alarm if no hello arrives within 2.5 minutes of this connect.
                arm.MachineVersion = null;
                arm.IsConnected = true;
                arm.LastConnected = Clock.UtcNow;
                context.SaveChanges();
                _bus.BroadcastArmChanged(arm);
            }
        }

        private void HandleArmDisconnected(string thumbprint)
        {
            using (var context = _cf.GetContext())
            {
                var arm = context.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == thumbprint);
                // Unknown thumbprints are ignored, as in the hello and heartbeat handlers.
                if (arm == null) return;
                arm.IsConnected = false;
                arm.LastDisconnected = Clock.UtcNow;
                context.SaveChanges();
            }
        }

        private void HandleHelloReceived(string thumbprint, string machineName, string version)
        {
            using (var context = _cf.GetContext())
            {
                var arm = context.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == thumbprint);
                if (arm == null) return;
                arm.MachineName = machineName;
                arm.MachineVersion = version;
                context.SaveChanges();
                _bus.BroadcastArmChanged(arm);
            }
        }

        private void HandleHeartbeatReceived(string thumbprint, string machineName)
        {
            using (var context = _cf.GetContext())
            {
                var arm = context.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == thumbprint);
                if (arm == null) return;
                arm.MachineName = machineName;
                // Heartbeats are saved without a broadcast; they only feed the timed rules in
                // Check.
                arm.LastHeartbeat = Clock.UtcNow;
                context.SaveChanges();
            }
        }

        private void Check()
        {
            using (var context = _cf.GetContext())
            {
                // Each arm runs through all six rules in this order on every pass. None of them
                // changes the arm, so this context is never saved.
                foreach (var arm in context.Arms)
                {
                    ArmDisconnectedSendsHeartbeat_ShouldDisconnect(arm);
                    ArmConnectedSendsNoHeartbeat_ShouldDisconnect(arm);
                    ArmDisconnected(arm);
                    ArmSendsNoHeartbeat(arm);
                    ArmSendsHeartbeat(arm);
                    ArmOutdated(arm);
                }
            }
        }

        internal void ArmDisconnectedSendsHeartbeat_ShouldDisconnect(Arm arm)
        {
            if (!arm.IsConnected)
            {
                // Requests a disconnect when the arm has been recorded as disconnected for over 5
                // minutes yet sent a heartbeat within the last 2.5 minutes. A comparison with a
                // null timestamp is false, so an arm lacking either timestamp is left alone.
                if (arm.LastDisconnected < _recentPast && _veryRecentPast < arm.LastHeartbeat)
                {
                    _bus.BroadcastDisconnectArmRequest(arm.Thumbprint);
                }
            }
        }

        internal void ArmConnectedSendsNoHeartbeat_ShouldDisconnect(Arm arm)
        {
            if (arm.IsConnected)
            {
                // Example: an arm connected 6 minutes ago whose last heartbeat was 7 minutes ago
                // is past both 5-minute limits, so a disconnect is requested. A heartbeat 4
                // minutes ago would prevent the request.
                if (arm.LastConnected < _recentPast && (!arm.LastHeartbeat.HasValue || arm.LastHeartbeat < _recentPast))
                {
                    _bus.BroadcastDisconnectArmRequest(arm.Thumbprint);
                }
            }
        }

        internal void ArmDisconnected(Arm arm)
        {
            if (!arm.IsConnected)
            {
                // Raises the alarm when no disconnect time is recorded or when it is over 5
                // minutes old. An arm that dropped 3 minutes ago gets no alarm until a later pass
                // finds it past 5 minutes.
                if (!arm.LastDisconnected.HasValue || arm.LastDisconnected < _recentPast)
                {
                    _bus.BroadcastSignal(new Signal(arm.Thumbprint, AlarmKey.ArmDisconnected)
                        .WithMessage("Arm '" + arm.MachineName + "' is not connected."));
                }
            }
        }

        internal void ArmSendsNoHeartbeat(Arm arm)
        {
            if (arm.IsConnected)
            {
                // Uses the same test as ArmConnectedSendsNoHeartbeat_ShouldDisconnect, so a silent
                // connected arm gets both the disconnect request and the ArmDisconnected alarm.
                if (arm.LastConnected < _recentPast && (!arm.LastHeartbeat.HasValue || arm.LastHeartbeat < _recentPast))
                {
                    _bus.BroadcastSignal(new Signal(arm.Thumbprint, AlarmKey.ArmDisconnected)
                        .WithMessage("Arm '" + arm.MachineName + "' is not connected."));
                }
            }
        }

        internal void ArmSendsHeartbeat(Arm arm)
        {
            if (arm.IsConnected)
            {
                // Only a heartbeat within the last 2.5 minutes clears the alarm. A heartbeat
                // between 2.5 and 5 minutes old neither clears nor raises it.
                if (arm.LastHeartbeat > _veryRecentPast)
                {
                    _bus.BroadcastSignal(Signal.Off(arm.Thumbprint, AlarmKey.ArmDisconnected));
                }
            }
        }

        private void ArmOutdated(Arm arm)
        {
            if (!arm.IsConnected) return;
            // Compares the version from the arm's hello with this monitor's own version, and a
            // match clears the alarm at once.
            if (arm.MachineVersion == MachineInfo.GetVersionNumber())
            {
                _bus.BroadcastSignal(Signal.Off(arm.Thumbprint, AlarmKey.ArmOutdated));
                return;
            }
            // A mismatch, including the null version left by a connect with no hello yet, raises
            // the alarm only once the arm has been connected for over 2.5 minutes.
            if (arm.LastConnected < _veryRecentPast)
            {
                _bus.BroadcastSignal(new Signal(arm.Thumbprint, AlarmKey.ArmOutdated)
                    .WithMessage("Arm '" + arm.MachineName + "' is outdated."));
            }
        }
    }
}
