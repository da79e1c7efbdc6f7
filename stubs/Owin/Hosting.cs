// Stands in for Microsoft.Owin.Hosting and Katana's HttpListener server: WebApp.Start serves the URLs with System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using log4net;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public IList<string> Urls { get; } = new List<string>();
    }

    public static class WebApp
    {
        /// <summary>Builds the pipeline with <paramref name="startup"/> and serves it on every URL; dispose to stop.</summary>
        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            var app = new AppBuilder();
            startup(app);
            return new ListenerServer(options.Urls, app.Build());
        }
    }

    internal class ListenerServer : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WebApp));
        private readonly List<HttpListener> _listeners = new List<HttpListener>();
        private readonly OwinMiddleware _pipeline;
        private volatile bool _stopped;

        public ListenerServer(IEnumerable<string> urls, OwinMiddleware pipeline)
        {
            _pipeline = pipeline;
            try
            {
                foreach (var url in urls)
                    Listen(url);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>One listener per URL, so an https address without a certificate does not stop the others.</summary>
        private void Listen(string url)
        {
            // "http://*:8080" is HttpListener's "http://+:8080/".
            var uri = new Uri(url.Replace("*", "localhost"));
            var prefix = url.Replace("://*", "://+").TrimEnd('/') + "/";
            // Katana's host has no such check; here an https URL without Mono certificate files is
            // skipped with a warning, and Start still succeeds for the other URLs.
            if (uri.Scheme == Uri.UriSchemeHttps && !HasMonoCertificate(uri.Port))
            {
                _log.Warn($"No certificate is bound to port {uri.Port} for HttpListener ({MonoCertificateFile(uri.Port, "cer")} and .pvk); {url} is not served.");
                return;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _listeners.Add(listener);
            _log.Info("Listening on " + prefix);
            Task.Run(() => Accept(listener));
        }

        // Mono's HttpListener takes the certificate of an https port from these files.
        private static bool HasMonoCertificate(int port)
            => Type.GetType("Mono.Runtime") == null || (File.Exists(MonoCertificateFile(port, "cer")) && File.Exists(MonoCertificateFile(port, "pvk")));

        private static string MonoCertificateFile(int port, string extension)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener", port + "." + extension);

        private async Task Accept(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception ex)
                {
                    // Closing the listener ends the wait with an exception: that is the stop.
                    if (_stopped || ex is ObjectDisposedException)
                        return;
                    _log.Error("Accepting a request failed.", ex);
                    continue;
                }
                var _ = Task.Run(() => Process(context));
            }
        }

        private async Task Process(HttpListenerContext listenerContext)
        {
            var req = listenerContext.Request;
            var resp = listenerContext.Response;
            var buffer = new MemoryStream();
            var request = new OwinRequest { Method = req.HttpMethod, Uri = req.Url, IsLocal = req.IsLocal, Body = req.InputStream };
            foreach (string name in req.Headers)
                request.Headers[name] = req.Headers[name];
            // Katana's HttpListener server streams the response; here the whole body is held in
            // memory until the pipeline ends, so nothing reaches the client before then.
            var context = new OwinContext(request, new OwinResponse { Body = buffer });
            try
            {
                try
                {
                    await _pipeline.Invoke(context);
                }
                catch (Exception ex)
                {
                    _log.Error($"{req.HttpMethod} {req.Url} failed.", ex);
                    context = new OwinContext(request, new OwinResponse { StatusCode = 500, Body = new MemoryStream() });
                }

                // The body was kept in memory (ToArray still works once a middleware closed it): headers go first.
                var response = context.Response;
                var body = (response.Body as MemoryStream ?? buffer).ToArray();
                resp.StatusCode = response.StatusCode;
                if (response.ReasonPhrase != null)
                    resp.StatusDescription = response.ReasonPhrase;
                foreach (var header in response.Headers)
                {
                    if (CaseInsensitiveEquals(header.Key, "Content-Type"))
                        resp.ContentType = header.Value;
                    else if (!CaseInsensitiveEquals(header.Key, "Content-Length") && !CaseInsensitiveEquals(header.Key, "Transfer-Encoding"))
                        resp.Headers[header.Key] = header.Value;
                }
                resp.ContentLength64 = body.Length;
                if (req.HttpMethod != "HEAD")
                    resp.OutputStream.Write(body, 0, body.Length);
                resp.Close();
            }
            catch (Exception ex)
            {
                _log.Error($"Answering {req.HttpMethod} {req.Url} failed.", ex);
                resp.Abort();
            }
        }

        private static bool CaseInsensitiveEquals(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public void Dispose()
        {
            _stopped = true;
            foreach (var listener in _listeners)
                listener.Close();
            _listeners.Clear();
        }
    }
}
