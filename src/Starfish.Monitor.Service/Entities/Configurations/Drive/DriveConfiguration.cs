/*
 * Drive alarm configuration; each new instance starts with DriveThreshold set to 90.
 */
namespace Starfish.Monitor.Service.Entities.Configurations.Drive
{
    public class DriveConfiguration : AlarmConfiguration
    {
        public int DriveThreshold { get; set; }

        public DriveConfiguration()
        {
            DriveThreshold = 90;
        }
    }
}
