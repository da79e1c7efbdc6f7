using System.Collections.Generic;
using System.Linq;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Probes
{
    /// <summary>
    /// A probe that takes the configurations of type T; it reads nothing until it has one that is
    /// enabled.
    /// </summary>
    public abstract class Probe<T> : IProbe where T : ProbeConfiguration
    {
        protected T Configuration { get; private set; }

        public virtual List<ProbeMessage> Check(ProbeSettings settings)
        {
            return Configuration?.Enabled == true ? CheckInternal(settings).ToList() : new List<ProbeMessage>();
        }

        /// <summary>
        /// Takes a configuration of type T and ignores others; null clears the configuration.
        /// </summary>
        public void Handle(ProbeConfiguration configuration)
        {
            if (configuration == null || configuration is T)
            {
                Configuration = (T) configuration;
            }
        }

        protected abstract IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings);
    }
}
