/*
 * One address to request, how often to request it, and whether certificate errors are ignored.
 */
using System;

namespace Starfish.Common.Probes.Url
{
    public class UrlToTest
    {
        public string Address { get; set; }
        public bool IgnoreSslErrors { get; set; }
        public TimeSpan Interval { get; set; }
    }
}
