/*
 * Contract for a probe: it takes configuration updates and produces messages on each check.
 */
using System.Collections.Generic;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Probes
{
    public interface IProbe
    {
        List<ProbeMessage> Check(ProbeSettings settings);
        void Handle(ProbeConfiguration configuration);
    }
}
