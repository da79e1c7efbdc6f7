using Autofac;

namespace Starfish.Arm.Service
{
    public class Bootstrapper
    {
        /// <summary>
        /// Configures a DI container.
        /// </summary>
        /// <returns>A new DI container.</returns>
        public static IContainer Initialize()
        {
            var builder = new ContainerBuilder();

            builder.RegisterModule<ArmServiceModule>();

            return builder.Build();
        }
    }
}
