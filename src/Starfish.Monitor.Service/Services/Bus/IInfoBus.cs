/*
 * Bus contract in which each event pairs with a Broadcast method that takes the same arguments.
 * The pairs cover arm connect and disconnect, hello and heartbeat messages, configuration and arm
 * changes, and arm disconnect and update requests. They also cover signals, alarm close requests,
 * new notifications and valid licenses.
 */
using System;

using Starfish.Communication;
using Starfish.Licensing;
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.Services.Bus
{
    public interface IInfoBus
    {
        event Action<CanSessionConnectArgs> CanArmConnect;
        event Action<string, string> ArmConnected;
        event Action<string> ArmDisconnected;
        event Action<string, string, string> HelloReceived;
        event Action<string, string> HeartbeatReceived;
        event Action NewNotification;
        event Action<AlarmConfigurationPack> AlarmConfigurationChanged;
        event Action<Arm> ArmChanged;
        event Action<string> DisconnectArmRequest;
        event Action<string> UpdateArmRequest;
        event Action<Signal> Signal;
        event Action<int> CloseAlarmRequest;
        event Action<License> ValidLicense;

        /// <summary>
        /// Parameters match the paired event's payload. For example, BroadcastHelloReceived takes
        /// thumbprint, machine name and version, which are HelloReceived's three strings.
        /// </summary>
        void BroadcastCanArmConnect(CanSessionConnectArgs args);
        void BroadcastArmConnected(string thumbprint, string machineName);
        void BroadcastArmDisconnected(string thumbprint);
        void BroadcastHelloReceived(string thumbprint, string machineName, string version);
        void BroadcastHeartbeatReceived(string thumbprint, string machineName);
        void BroadcastAlarmConfigurationChanged(AlarmConfigurationPack configuration);
        void BroadcastArmChanged(Arm arm);
        void BroadcastNewNotification();
        void BroadcastDisconnectArmRequest(string thumbprint);
        void BroadcastUpdateArmRequest(string thumbprint);
        void BroadcastSignal(Signal signal);
        void BroadcastCloseAlarmRequest(int id);
        void BroadcastValidLicense(License license);
    }
}
