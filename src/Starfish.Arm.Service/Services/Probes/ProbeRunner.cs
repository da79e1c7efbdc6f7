/*
 * A background thread runs probe rounds, and UpdateConfiguration is called from other threads when
 * the monitor sends configurations. Both take _lock, so a round never sees probes halfway through
 * being reconfigured. One ProbeSettings object is read from disk when the thread starts. The same
 * object is then passed to every round and written back after each one. Start must be called
 * before Stop, because the thread is created there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Starfish.Common;
using Starfish.Common.Messages;
using Starfish.Common.Probes;
using Starfish.Communication;
using Starfish.Communication.Messages;

namespace Starfish.Arm.Service.Services.Probes
{
    /// <summary>
    /// Each round, while connected, sends a heartbeat and the messages of every probe, then saves the
    /// probe settings. Rounds run every interval and at once when a configuration arrives.
    /// </summary>
    public class ProbeRunner
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProbeRunner));

        private readonly TeltarioClient _client;
        private readonly IEnumerable<IProbe> _probes;
        private readonly IProbeSettingsService _settingsService;
        private readonly TimeSpan _interval;
        /// <summary>
        /// Manual reset, so once Stop sets it, it stays set and ends the loop at the next wait.
        /// </summary>
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: several configurations arriving during a round wake the loop only once.
        /// </summary>
        private readonly AutoResetEvent _configured = new AutoResetEvent(false);
        private readonly object _lock = new object();
        private Thread _thread;

        public ProbeRunner(TeltarioClient client, IEnumerable<IProbe> probes, IProbeSettingsService settingsService, TimeSpan? interval = null)
        {
            _client = client;
            _probes = probes;
            _settingsService = settingsService;
            // One minute when no interval is given.
            _interval = interval ?? TimeSpan.FromMinutes(1);
        }

        public void Start()
        {
            _thread = new Thread(() =>
                {
                    // The first round runs at once. WaitAny returns 0 only for _stop, and it
                    // reports the lowest index when both events are set, so stopping wins over a
                    // pending configuration. A timeout or _configured returns another value and
                    // starts the next round.
                    var settings = _settingsService.LoadFromDisk();
                    do
                    {
                        Round(settings);
                    } while (WaitHandle.WaitAny(new WaitHandle[] {_stop, _configured}, _interval) != 0);
                });
            _thread.Start();
        }

        public void Stop()
        {
            _stop.Set();
            // Join blocks until the round in progress, including its save, has finished.
            _thread.Join();
        }

        /// <summary>
        /// Hands each probe the configurations of the pack; a null pack (after a disconnect) leaves
        /// every probe without one.
        /// </summary>
        public void UpdateConfiguration(ProbeConfigurationPack pack)
        {
            lock (_lock)
            {
                foreach (var probe in _probes)
                {
                    // Clearing first means a probe whose type is missing from the new pack ends up
                    // disabled. If the pack holds two configurations of one type, the probe keeps
                    // the last.
                    probe.Handle(null);
                    foreach (var configuration in pack?.List ?? new List<ProbeConfiguration>())
                    {
                        probe.Handle(configuration);
                    }
                }
            }

            // Set outside the lock, so the loop runs a round with the new configurations straight
            // away.
            _configured.Set();
        }

        private void Round(ProbeSettings settings)
        {
            // While disconnected no heartbeat is sent and the settings are not saved; the thread
            // just waits for the next wake.
            if (!_client.IsConnected)
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    Send(StarfishMessageType.ArmHeartbeatMessage, new ArmHeartbeatMessage());
                    foreach (var probe in _probes)
                    {
                        List<ProbeMessage> messages;
                        try
                        {
                            // A failing probe is logged and skipped, so the remaining probes still
                            // report in this round.
                            messages = probe.Check(settings);
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"{probe.GetType().Name} failed.", ex);
                            continue;
                        }

                        messages.ForEach(x => Send(StarfishMessageType.ArmProbeMessage, x));
                    }
                }

                // Saved after every round, so the time each probe last looked survives a restart.
                // An error from sending or saving ends up in the warning below and does not stop
                // the loop.
                _settingsService.SaveToDisk(settings);
            }
            catch (Exception ex)
            {
                _log.Warn($"Probe round failed: {ex.Message}");
            }
        }

        private void Send(StarfishMessageType type, object value)
        {
            // The message type is sent by name and the payload is carried in the message's value.
            var message = new JsonMessage {MessageType = type.Name};
            message.SetValue(value);
            _client.Send(message);
        }
    }
}
