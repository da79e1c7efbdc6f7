using System.Collections.Generic;
using Starfish.Common.Infrastructure;

namespace Starfish.Common.Probes.Process
{
    public class ProcessMessage : ProbeMessage
    {
        /// <summary>
        /// The names of the running processes.
        /// </summary>
        public List<string> Processes { get; set; } = new List<string>();

        /// <summary>
        /// Whether a process of that name runs, ignoring case.
        /// </summary>
        public bool IsRunning(string name)
        {
            return Processes.Exists(x => CaseInsensitive.AreEqual(x, name));
        }
    }
}
