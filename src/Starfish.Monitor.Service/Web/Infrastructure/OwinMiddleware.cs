/*
 * Two OWIN middleware components. One sets a no-cache header before passing the request on. The
 * other lets the rest of the pipeline run, then writes the site's 404 page into any response that
 * ends with status 404.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Starfish.Monitor.Service.Web.Infrastructure
{
    internal class CacheControlNoCacheMiddleware : OwinMiddleware
    {
        public CacheControlNoCacheMiddleware(OwinMiddleware next, IAppBuilder app)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            // Set before Next runs, so components later in the pipeline can still replace the
            // header.
            context.Response.Headers["Cache-Control"] = "no-cache, must-revalidate";
            await Next.Invoke(context);
        }
    }

    internal class NotFoundMiddleware : OwinMiddleware
    {
        public NotFoundMiddleware(OwinMiddleware next, IAppBuilder app)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            await Next.Invoke(context);

            if (context.Response.StatusCode == 404)
            {
                // Disposing the writer also closes the response body stream. The page path is
                // relative to the static folder, which is itself relative to the current
                // directory.
                using (var writer = new StreamWriter(context.Response.Body))
                {
                    var content = File.ReadAllText(Path.Combine(SelfHostingSettings.StaticFilesFolder, @"views\404.html"));
                    writer.Write(content);
                    writer.Flush();
                }
            }
        }
    }
}
