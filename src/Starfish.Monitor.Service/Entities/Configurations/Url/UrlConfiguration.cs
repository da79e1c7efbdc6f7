/*
 * Url status alarm configuration, displayed as "Url status", holding the addresses to check,
 * starting with an empty list.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Entities.Configurations.Url
{
    public class UrlConfiguration : AlarmConfiguration
    {
        public List<Url> Urls { get; set; }

        public override string Name => "Url status";

        public UrlConfiguration()
        {
            Urls = new List<Url>();
        }
    }
}
