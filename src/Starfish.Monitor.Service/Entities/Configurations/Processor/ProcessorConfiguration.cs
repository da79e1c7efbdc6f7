/*
 * Processor alarm configuration; each new instance starts with ProcessorThreshold set to 90.
 */
namespace Starfish.Monitor.Service.Entities.Configurations.Processor
{
    public class ProcessorConfiguration : AlarmConfiguration
    {
        public int ProcessorThreshold { get; set; }

        public ProcessorConfiguration()
        {
            ProcessorThreshold = 90;
        }
    }
}
