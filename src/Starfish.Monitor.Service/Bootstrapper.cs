using System.Web.Http;
using Autofac;
using Autofac.Integration.WebApi;

namespace Starfish.Monitor.Service
{
    public class Bootstrapper
    {
        /// <summary>
        /// Configures a DI container.
        /// </summary>
        /// <returns>A new DI container.</returns>
        public static IContainer Initialize()
        {
            // The mapper is configured before the container is built, so any component resolved
            // afterwards can use it.
            MapperConfigurator.Configure();

            var builder = new ContainerBuilder();

            builder.RegisterModule<MonitorServiceModule>();

            return builder.Build();
        }
    }
}
