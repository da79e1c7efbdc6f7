using System.Web.Http;

namespace Starfish.Monitor.Service.Web.Api.Infrastructure
{
    /// <summary>
    /// Base of the API controllers: every action needs a valid bearer token.
    /// </summary>
    [Authorize]
    public abstract class AuthorizedApiController : ApiController
    {
    }
}
