/*
 * Builds the OWIN pipeline for the monitor's web host, with components running in the order they
 * are added. OAuth token issuing and bearer authentication come first, then Web API with its
 * routes, handlers and JSON settings. After that come a cache header, the error page and static
 * files from the app folder, and finally the custom 404 page.
 */
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using Autofac;
using Autofac.Integration.WebApi;
using Microsoft.Owin;
using Microsoft.Owin.Diagnostics;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Owin;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Web.Authentication;
using Starfish.Monitor.Service.Web.Infrastructure;

namespace Starfish.Monitor.Service.Web
{
    public class WebAppStartup
    {
        private readonly ILifetimeScope _container;

        public WebAppStartup(ILifetimeScope container)
        {
            _container = container;
        }

        public void Configure(IAppBuilder app)
        {
            UseOAuth(app);

            app.UseWebApi(ConfigureWebApi());
            app.Use<CacheControlNoCacheMiddleware>(app);
            app.UseErrorPage();
            app.UseFileServer(ConfigureStaticFiles());
            app.Use<NotFoundMiddleware>(app);
        }

        private void UseOAuth(IAppBuilder app)
        {
            // Tokens are issued only over HTTPS at /api/oauth/token and expire after one day. The
            // provider comes from the container.
            app.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions
            {
                AllowInsecureHttp = false,
                TokenEndpointPath = new PathString("/api/oauth/token"),
                AccessTokenExpireTimeSpan = System.TimeSpan.FromDays(1),
                Provider = _container.Resolve<MyOAuthAuthorizationServerProvider>()
            });
            // With default options, bearer tokens issued by the authorization server above are
            // read and turned into the request's user.
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions());
        }

        private HttpConfiguration ConfigureWebApi()
        {
            var config = new HttpConfiguration
            {
                DependencyResolver = new AutofacWebApiDependencyResolver(_container)
            };

            // Example: /api/update/hasUpdate goes to UpdateController.HasUpdate. Without an action
            // segment the action is DefaultAction, and id may be left out.
            config.Routes.MapHttpRoute("API", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional, action = "DefaultAction" });
            config.MessageHandlers.Add(new CacheControlNoStoreHandler());

            ConfigureJsonSerialization(config);
            // Called after all settings so routes and services are finalized before the host uses
            // the configuration.
            config.EnsureInitialized();
            return config;
        }

        private void ConfigureJsonSerialization(HttpConfiguration config)
        {
            // Removing all formatters leaves JSON as the only media type Web API can read or
            // write.
            config.Formatters.Clear();
            config.Formatters.Add(new JsonMediaTypeFormatter());
            // TypeNameHandling.Objects writes a "$type" property for objects and honours it when
            // reading. Type names pass through TypeNameSerializationBinder for this assembly.
            config.Formatters.JsonFormatter.SerializerSettings =
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    TypeNameHandling = TypeNameHandling.Objects,
                    Binder = new TypeNameSerializationBinder(typeof(WebAppStartup).Assembly)
                };
            // Enums are written as their names instead of numbers.
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());
        }

        private static FileServerOptions ConfigureStaticFiles()
        {
            IFileSystem fileSystem = new PhysicalFileSystem(SelfHostingSettings.StaticFilesFolder);

            var fileServerOptions = new FileServerOptions
            {
                EnableDefaultFiles = true,
                FileSystem = fileSystem
            };

            // The same file system is set on the static-file options so that files and default
            // documents come from one folder.
            fileServerOptions.StaticFileOptions.FileSystem = fileSystem;
            // Files with unrecognized extensions are served as well, instead of getting a 404.
            fileServerOptions.StaticFileOptions.ServeUnknownFileTypes = true;
            fileServerOptions.DefaultFilesOptions.DefaultFileNames = new[] { "index.html" };
            return fileServerOptions;
        }
    }
}
