/*
 * One log and source pair belonging to the configuration named by ConfigurationId. Both strings
 * are required, and ToString gives "Log, Source", e.g. "Application, Backup".
 */
using System.ComponentModel.DataAnnotations;

namespace Starfish.Monitor.Service.Entities.Configurations.EventLog
{
    public class EventLogSource
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Log { get; set; }
        [Required]
        public string Source { get; set; }

        public override string ToString()
        {
            return Log + ", " + Source;
        }
    }
}
