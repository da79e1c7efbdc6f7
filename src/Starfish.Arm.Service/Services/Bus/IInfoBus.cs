/*
 * Event channel carrying probe configuration packs from publishers to subscribers; a null pack is
 * published on disconnect.
 */
using System;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Bus
{
    public interface IInfoBus
    {
        event Action<ProbeConfigurationPack> ConfigurationUpdate;
        void OnConfigurationUpdate(ProbeConfigurationPack config);
    }
}
