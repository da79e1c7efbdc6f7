/*
 * Probe handler contract: it turns a probe message plus thumbprint into a list of signals, and
 * separately receives an AlarmConfiguration.
 */
using System.Collections.Generic;
using Starfish.Common.Probes;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
    internal interface IProbeMessageHandler
    {
        List<Signal> Handle(string thumbprint, ProbeMessage message);
        void Handle(AlarmConfiguration configuration);
    }
}
