namespace Starfish.Common.Probes.Processor
{
    public class ProcessorMessage : ProbeMessage
    {
        /// <summary>
        /// Processor usage in whole percent.
        /// </summary>
        public int Percent { get; set; }
    }
}
