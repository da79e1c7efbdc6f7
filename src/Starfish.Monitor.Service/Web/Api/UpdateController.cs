/*
 * Web API actions that report whether a newer version exists and start an update, both delegating
 * to IUpdateService.
 */
using System.Web.Http;
using Starfish.Monitor.Service.Services.Updates;
using Starfish.Monitor.Service.Web.Api.Infrastructure;

namespace Starfish.Monitor.Service.Web.Api
{
    public class UpdateController : AuthorizedApiController
    {
        private readonly IUpdateService _update;

        public UpdateController(IUpdateService update)
        {
            _update = update;
        }

        [HttpGet]
        public bool HasUpdate()
        {
            string latest = _update.GetLatestVersion();
            // Uses plain string inequality, so any difference counts. For example, "1.2" against
            // "1.2.0", or a latest version older than the current one, also reports an update.
            return _update.GetCurrentVersionNumber() != latest;
        }

        [HttpGet]
        public void Update()
        {
            _update.UpdateToLatestVersion();
        }
    }
}
