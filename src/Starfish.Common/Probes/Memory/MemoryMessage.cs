namespace Starfish.Common.Probes.Memory
{
    public class MemoryMessage : ProbeMessage
    {
        /// <summary>
        /// Physical memory in bytes.
        /// </summary>
        public long Total { get; set; }
        /// <summary>
        /// Available physical memory in bytes.
        /// </summary>
        public long Free { get; set; }

        /// <summary>
        /// The used part in whole percent, rounded down.
        /// </summary>
        public int Percent()
        {
            return Total <= 0 ? 0 : (int)((Total - Free) * 100 / Total);
        }
    }
}
