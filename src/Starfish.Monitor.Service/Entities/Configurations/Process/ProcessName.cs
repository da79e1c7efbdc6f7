using System.ComponentModel.DataAnnotations;

namespace Starfish.Monitor.Service.Entities.Configurations.Process
{
    /// <summary>
    /// One process expected to run, with an optional description shown in the alarm.
    /// </summary>
    public class ProcessName
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
