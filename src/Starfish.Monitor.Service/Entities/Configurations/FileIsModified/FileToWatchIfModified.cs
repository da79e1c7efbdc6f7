using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Starfish.Monitor.Service.Entities.Configurations.FileIsModified
{
    /// <summary>
    /// One file path that must be modified at least once per interval.
    /// </summary>
    public class FileToWatchIfModified
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string Interval { get; set; }

        /// <summary>
        /// Not stored; Interval holds the text, as Url.Interval does.
        /// </summary>
        [NotMapped]
        public TimeSpan IntervalTime
        {
            get { return TimeSpan.Parse(Interval); }
            set { Interval = $"{value.Hours:D2}:{value.Minutes:D2}:{value.Seconds:D2}"; }
        }
    }
}
