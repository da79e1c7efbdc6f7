/*
 * Memory alarm configuration; each new instance starts with MemoryThreshold set to 90.
 */
namespace Starfish.Monitor.Service.Entities.Configurations.Memory
{
    public class MemoryConfiguration : AlarmConfiguration
    {
        public int MemoryThreshold { get; set; }

        public MemoryConfiguration()
        {
            MemoryThreshold = 90;
        }

    }
}
