using System;

namespace Starfish.Licensing
{
    /// <summary>
    /// What a product licence grants: how many arms may connect, to builds made until a date.
    /// </summary>
    public class License
    {
        public Guid Id { get; set; }
        public string Product { get; set; }
        public string Owner { get; set; }
        public int ArmLimit { get; set; }
        public DateTime Issued { get; set; }

        /// <summary>
        /// The licence covers builds made up to and including this day.
        /// </summary>
        public DateTime UpdatesUntil { get; set; }
    }
}
