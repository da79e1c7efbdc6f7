// Stands in for Microsoft.Owin.Diagnostics (UseErrorPage): an exception from the rest of the pipeline becomes a 500 page showing it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Diagnostics;

namespace Microsoft.Owin.Diagnostics
{
    public class ErrorPageMiddleware : OwinMiddleware
    {
        public ErrorPageMiddleware(OwinMiddleware next) : base(next) { }

        public override async Task Invoke(IOwinContext context)
        {
            try
            {
                await Next.Invoke(context);
            }
            catch (Exception ex)
            {
                var response = context.Response;
                // What was written before the failure goes; a body closed by the failing middleware is replaced.
                if (!response.Body.CanWrite)
                    response.Body = new MemoryStream();
                else if (response.Body.CanSeek)
                    response.Body.SetLength(0);
                response.StatusCode = 500;
                response.ReasonPhrase = "Internal Server Error";
                response.ContentType = "text/html; charset=utf-8";
                var html = $"<!DOCTYPE html><html><head><title>Error</title></head><body><h1>An error occurred while processing the request.</h1><pre>{WebUtility.HtmlEncode(ex.ToString())}</pre></body></html>";
                var bytes = Encoding.UTF8.GetBytes(html);
                await response.Body.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }
}

namespace Owin
{
    public static class ErrorPageExtensions
    {
        public static IAppBuilder UseErrorPage(this IAppBuilder app) => app.Use(typeof(ErrorPageMiddleware));
    }
}
