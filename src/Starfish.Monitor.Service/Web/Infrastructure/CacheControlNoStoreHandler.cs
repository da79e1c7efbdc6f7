using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Starfish.Monitor.Service.Web.Infrastructure
{
    public class CacheControlNoStoreHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Headers are set after the inner handlers finish, so they overwrite any Cache-Control
            // a controller set.
            var response = await base.SendAsync(request, cancellationToken);

            response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
            response.Headers.Pragma.Add(new NameValueHeaderValue("no-cache"));

            return response;
        }
    }
}
