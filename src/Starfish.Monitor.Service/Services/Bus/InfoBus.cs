/*
 * Acts as an in-process publish/subscribe hub: every Broadcast method raises the event of matching
 * name, passing its arguments through unchanged. Publishers and subscribers only reach each other
 * when they hold the same instance. The controllers in this document publish arm update and
 * disconnect requests, arm changes and alarm configuration packs through it. Delivery is
 * synchronous: each Broadcast call returns only after all handlers of that event have run.
 */
using System;
using System.Collections.Generic;
using Starfish.Communication;
using Starfish.Licensing;
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.Services.Bus
{
    public class InfoBus : IInfoBus
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check and does
        /// nothing when nobody has subscribed.
        /// </summary>
        public event Action<CanSessionConnectArgs> CanArmConnect = x => { };                
        public event Action<string, string> ArmConnected = (x,y)=> { };
        public event Action<string> ArmDisconnected = x => { };
        public event Action<string, string, string> HelloReceived = (x,y,z)=> { };
        public event Action<string, string> HeartbeatReceived = (x, y) => { };

        public event Action<AlarmConfigurationPack> AlarmConfigurationChanged = config => { };
        public event Action<Arm> ArmChanged = arm => { };
        public event Action<List<Arm>> ArmsChanged = arms => { };
        public event Action<string> DisconnectArmRequest = thumbprint => { };
        public event Action<string> UpdateArmRequest = thumbprint => { };

        public event Action<Signal> Signal = signal => { };
        public event Action<int> CloseAlarmRequest = id => { };
        public event Action<License> ValidLicense = signal => { };
        public event Action NewNotification = () => { };
        
        /// <summary>
        /// Handlers run on the caller's thread in subscription order; an exception thrown by one
        /// propagates out of the Broadcast call, and the remaining handlers of that event are not
        /// run.
        /// </summary>
        public void BroadcastCanArmConnect(CanSessionConnectArgs args)
        {
            CanArmConnect(args);
        }
        
        public void BroadcastArmConnected(string thumbprint, string machineName)
        {
            ArmConnected(thumbprint, machineName);
        }

        public void BroadcastArmDisconnected(string thumbprint)
        {
            ArmDisconnected(thumbprint);
        }

        public void BroadcastHelloReceived(string thumbprint, string machineName, string version)
        {
            HelloReceived(thumbprint, machineName, version);
        }

        public void BroadcastHeartbeatReceived(string thumbprint, string machineName)
            => HeartbeatReceived(thumbprint, machineName);

        public void BroadcastAlarmConfigurationChanged(AlarmConfigurationPack configuration)
        {
            AlarmConfigurationChanged(configuration);
        }

        public void BroadcastArmChanged(Arm arm)
        {
            ArmChanged(arm);
        }

        /// <summary>
        /// The list is passed by reference, so every subscriber receives the same instance the
        /// caller holds.
        /// </summary>
        public void BroadcastArmsChanged(List<Arm> arms)
        {
            ArmsChanged(arms);
        }
        
        public void BroadcastNewNotification()
        {
            NewNotification();
        }
        
        public void BroadcastDisconnectArmRequest(string thumbprint)
            => DisconnectArmRequest(thumbprint);

        public void BroadcastUpdateArmRequest(string thumbprint)
            => UpdateArmRequest(thumbprint);
        
        public void BroadcastSignal(Signal signal)
        {
            Signal(signal);
        }

        public void BroadcastCloseAlarmRequest(int id)
        {
            CloseAlarmRequest(id);
        }

        public void BroadcastValidLicense(License license)
        {
            ValidLicense(license);
        }
    }
}
