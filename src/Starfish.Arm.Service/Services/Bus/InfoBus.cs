/*
 * Relays configuration packs from the publisher to every subscriber of ConfigurationUpdate.
 */
using System;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Bus
{
    public class InfoBus : IInfoBus
    {
        /// <summary>
        /// The empty starting handler lets an update be raised with no subscriber without a null
        /// check.
        /// </summary>
        public event Action<ProbeConfigurationPack> ConfigurationUpdate = x => { };

        public void OnConfigurationUpdate(ProbeConfigurationPack config) => ConfigurationUpdate(config);
    }
}
