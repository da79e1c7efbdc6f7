// Stands in for Autofac.Integration.WebApi (Autofac.WebApi2): controllers registered by assembly, and a Web API dependency
// resolver giving each request its own lifetime scope tagged as a request scope (what InstancePerRequest matches).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using Autofac.Builder;
using Autofac.Core.Lifetime;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        /// <summary>Registers, as themselves, the Web API controllers (IHttpController types named *Controller) of the assemblies.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(
            this ContainerBuilder builder, params Assembly[] controllerAssemblies)
            => builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.Ordinal));
    }

    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _container;
        private readonly AutofacWebApiDependencyScope _rootScope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _container = container;
            _rootScope = new AutofacWebApiDependencyScope(container, false);
        }

        public object GetService(Type serviceType) => _rootScope.GetService(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => _rootScope.GetServices(serviceType);

        public IDependencyScope BeginScope()
            => new AutofacWebApiDependencyScope(_container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag), true);

        /// <summary>The container belongs to whoever made it: it stays.</summary>
        public void Dispose()
        {
        }
    }

    internal class AutofacWebApiDependencyScope : IDependencyScope
    {
        private readonly ILifetimeScope _scope;
        private readonly bool _owned;

        public AutofacWebApiDependencyScope(ILifetimeScope scope, bool owned)
        {
            _scope = scope;
            _owned = owned;
        }

        public object GetService(Type serviceType) => _scope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
            => (IEnumerable<object>)_scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));

        public void Dispose()
        {
            if (_owned)
                _scope.Dispose();
        }
    }
}
