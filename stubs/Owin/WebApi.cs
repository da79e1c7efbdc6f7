// Stands in for Web API's OWIN host (UseWebApi): each request goes to Web API's HttpServer with the request principal;
// a request that no route matches goes on down the pipeline.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
            => app.Use(typeof(WebApiMiddleware), configuration);
    }

    internal class WebApiMiddleware : OwinMiddleware
    {
        private readonly HttpConfiguration _configuration;
        private readonly HttpMessageInvoker _server;

        public WebApiMiddleware(OwinMiddleware next, HttpConfiguration configuration) : base(next)
        {
            _configuration = configuration;
            _server = new HttpMessageInvoker(new HttpServer(configuration));
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
            {
                request.Content = new StreamContent(owinRequest.Body);
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                var policy = _configuration.IncludeErrorDetailPolicy;
                // VirtualPathRoot is fixed at "/", where Web API's OWIN adapter takes it from the
                // request's PathBase.
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = _configuration,
                    Principal = owinRequest.User,
                    IsLocal = owinRequest.IsLocal,
                    IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always || (policy != IncludeErrorDetailPolicy.Never && owinRequest.IsLocal),
                    VirtualPathRoot = "/",
                    Url = new UrlHelper(request),
                });

                try
                {
                    // Web API's OWIN adapter passes the request's call-cancelled token; with
                    // CancellationToken.None, an aborted request does not cancel this call.
                    using (var response = await _server.SendAsync(request, CancellationToken.None))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                        {
                            await Next.Invoke(context);
                            return;
                        }

                        var owinResponse = context.Response;
                        owinResponse.StatusCode = (int)response.StatusCode;
                        owinResponse.ReasonPhrase = response.ReasonPhrase;
                        foreach (var header in response.Headers)
                            owinResponse.Headers[header.Key] = string.Join(", ", header.Value);
                        if (response.Content != null)
                        {
                            foreach (var header in response.Content.Headers)
                                owinResponse.Headers[header.Key] = string.Join(", ", header.Value);
                            await response.Content.CopyToAsync(owinResponse.Body);
                        }
                    }
                }
                finally
                {
                    request.DisposeRequestResources();
                }
            }
        }
    }
}
