using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Starfish.Monitor.Service.Entities.Configurations.ScheduledTask
{
    /// <summary>
    /// One scheduled task expected to run each day between a start and a finish time.
    /// </summary>
    public class ScheduledTask
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        [Required]
        public string ExpectedStart { get; set; }
        [Required]
        public string ExpectedFinish { get; set; }

        /// <summary>
        /// Not stored; ExpectedStart holds the text, as Url.Interval does.
        /// </summary>
        [NotMapped]
        public TimeSpan ExpectedStartTime
        {
            get { return TimeSpan.Parse(ExpectedStart); }
            set { ExpectedStart = $"{value.Hours:D2}:{value.Minutes:D2}:{value.Seconds:D2}"; }
        }

        [NotMapped]
        public TimeSpan ExpectedFinishTime
        {
            get { return TimeSpan.Parse(ExpectedFinish); }
            set { ExpectedFinish = $"{value.Hours:D2}:{value.Minutes:D2}:{value.Seconds:D2}"; }
        }
    }
}
