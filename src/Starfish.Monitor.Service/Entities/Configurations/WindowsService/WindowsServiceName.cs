using System.ComponentModel.DataAnnotations;

namespace Starfish.Monitor.Service.Entities.Configurations.WindowsService
{
    /// <summary>
    /// One service name (may hold "*" wildcards) with a note on why it is ignored.
    /// </summary>
    public class WindowsServiceName
    {
        public int Id { get; set; }
        public int ConfigurationId { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }

        public WindowsServiceName()
        {
        }

        public WindowsServiceName(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
