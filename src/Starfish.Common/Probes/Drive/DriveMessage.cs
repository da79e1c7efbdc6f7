namespace Starfish.Common.Probes.Drive
{
    public class DriveMessage : ProbeMessage
    {
        public string Name { get; set; }
        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long Total { get; set; }
        /// <summary>
        /// Free space in bytes.
        /// </summary>
        public long Free { get; set; }

        /// <summary>
        /// The used part in whole percent, rounded down; 0 for a drive of no size.
        /// </summary>
        public int PercentFull()
        {
            return Total <= 0 ? 0 : (int)((Total - Free) * 100 / Total);
        }
    }
}
