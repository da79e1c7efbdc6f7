/*
 * Immutable holder for the service's executable path, name and description, which the service and
 * app-data commands read; the setters are private and only the constructor writes them.
 */
namespace Starfish.Common.CommandLine
{
    public class ServiceDescription
    {
        public string BinPath { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        public ServiceDescription(string binPath, string name, string description)
        {
            BinPath = binPath;
            Name = name;
            Description = description;
        }
    }
}
