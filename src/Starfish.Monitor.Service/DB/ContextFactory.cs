namespace Starfish.Monitor.Service.DB
{
    /// <summary>
    /// Opens each context on a new connection to the configured database file.
    /// </summary>
    public class ContextFactory : IContextFactory
    {
        private readonly MonitorConfiguration _config;

        public ContextFactory(MonitorConfiguration config)
        {
            _config = config;
        }

        public StarfishDbContext GetContext()
        {
            return new StarfishDbContext(_config.DataBaseConnection);
        }
    }
}
