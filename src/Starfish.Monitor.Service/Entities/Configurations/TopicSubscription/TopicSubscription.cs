/*
 * One topic subscription to watch, stored as a connection string, topic, subscription and check
 * interval, all of them required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Starfish.Monitor.Service.Entities.Configurations.TopicSubscription
{
    public class TopicSubscription
    {

        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string ConnectionString { get; set; }
        [Required]
        public string Topic { get; set; }
        [Required]
        public string Subscription { get; set; }
        [Required]
        public string Interval { get; set; }


        /// <summary>
        /// Maps the stored Interval text to a TimeSpan. Setting 5 minutes writes "00:05:00" through
        /// the D2 formats, and reading parses that text back, throwing if it is not a valid time
        /// span.
        /// </summary>
        [NotMapped]
        public TimeSpan IntervalTime
        {
            get { return TimeSpan.Parse(Interval); }
            set { Interval = $"{value.Hours:D2}:{value.Minutes:D2}:{value.Seconds:D2}"; }
        }

        [NotMapped]
        public string FullName => ConnectionString + @"/" + Topic + @"/" + Subscription;

        public override string ToString()
        {
            return Topic + @"/" + Subscription;
        }
    }
}
