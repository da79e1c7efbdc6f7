using System;

namespace Starfish.Common.Probes
{
    /// <summary>
    /// A reading of a probe; Created is the arm's local time when the reading was made.
    /// </summary>
    public abstract class ProbeMessage
    {
        public DateTimeOffset Created { get; set; } = DateTimeOffset.Now;
    }
}
