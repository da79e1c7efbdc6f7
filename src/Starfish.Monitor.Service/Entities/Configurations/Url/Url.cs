/*
 * One address to poll, with its check interval and optional expectations about the response code
 * and body.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Starfish.Monitor.Service.Entities.Configurations.Url
{
    public class Url
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Address { get; set; }
        [Required]
        public bool IgnoreSslErrors { get; set; }
        [Required]
        public string Interval { get; set; }


        /// <summary>
        /// Stored as "hh:mm:ss" text, so 30 seconds becomes "00:00:30"; reading parses it back and
        /// throws on text that is not a time span.
        /// </summary>
        [NotMapped]
        public TimeSpan IntervalTime
        {
            get { return TimeSpan.Parse(Interval); }
            set { Interval = $"{value.Hours:D2}:{value.Minutes:D2}:{value.Seconds:D2}"; }
        }
        public int? ExpectedResponseCode { get; set; }
        public string ExpectedResponse { get; set; }

        /// <summary>
        /// Each check is on only when its expectation is set: a non-null code, or a body that is
        /// neither empty nor whitespace.
        /// </summary>
        public bool IsResponseCodeMatch => ExpectedResponseCode != null;
        public bool IsResponseMatch => !string.IsNullOrWhiteSpace(ExpectedResponse);


        public override string ToString()
        {
            return Address ?? "";
        }
    }
}
