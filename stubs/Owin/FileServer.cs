// Stands in for Microsoft.Owin.FileSystems (PhysicalFileSystem) and Microsoft.Owin.StaticFiles (UseFileServer with default files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);
    }

    public interface IFileInfo
    {
        string Name { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }

    /// <summary>Files under a folder; nothing outside it is found.</summary>
    public class PhysicalFileSystem : IFileSystem
    {
        private readonly string _root;

        public PhysicalFileSystem(string root)
        {
            // The callers write Windows paths (".\app\").
            _root = Path.GetFullPath(root.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            fileInfo = null;
            var path = Path.GetFullPath(Path.Combine(_root, subpath.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar)));
            if (!(path + Path.DirectorySeparatorChar).StartsWith(_root, StringComparison.Ordinal))
                return false;
            if (File.Exists(path))
                fileInfo = new PhysicalFileInfo(new FileInfo(path));
            else if (Directory.Exists(path))
                fileInfo = new PhysicalFileInfo(new DirectoryInfo(path));
            return fileInfo != null;
        }

        private class PhysicalFileInfo : IFileInfo
        {
            private readonly FileSystemInfo _info;

            public PhysicalFileInfo(FileSystemInfo info)
            {
                _info = info;
            }

            public string Name => _info.Name;
            public bool IsDirectory => _info is DirectoryInfo;
            public Stream CreateReadStream() => File.OpenRead(_info.FullName);
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public IFileSystem FileSystem { get; set; }
        /// <summary>Serve files whose extension has no known content type, as application/octet-stream.</summary>
        public bool ServeUnknownFileTypes { get; set; }
    }

    public class DefaultFilesOptions
    {
        /// <summary>
        /// Only index.html is looked for, unlike Katana, whose default list also holds default.htm,
        /// default.html and index.htm.
        /// </summary>
        public IList<string> DefaultFileNames { get; set; } = new[] { "index.html" };
    }

    public class FileServerOptions
    {
        public bool EnableDefaultFiles { get; set; }
        public IFileSystem FileSystem
        {
            get => StaticFileOptions.FileSystem;
            set => StaticFileOptions.FileSystem = value;
        }
        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
        public DefaultFilesOptions DefaultFilesOptions { get; } = new DefaultFilesOptions();
    }

    /// <summary>Answers GET and HEAD with a file, or a folder's default file; anything else goes on.</summary>
    public class FileServerMiddleware : OwinMiddleware
    {
        /// <summary>
        /// This table is short, unlike Katana's content type provider, which knows far more
        /// extensions; a file whose extension is missing here is refused unless unknown types are
        /// served.
        /// </summary>
        private static readonly Dictionary<string, string> _contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".css"] = "text/css", [".js"] = "application/javascript",
            [".json"] = "application/json", [".map"] = "application/json", [".txt"] = "text/plain", [".xml"] = "text/xml",
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif",
            [".svg"] = "image/svg+xml", [".ico"] = "image/x-icon", [".woff"] = "font/woff", [".woff2"] = "font/woff2",
            [".ttf"] = "font/ttf", [".eot"] = "application/vnd.ms-fontobject",
        };

        private readonly FileServerOptions _options;

        public FileServerMiddleware(OwinMiddleware next, FileServerOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var path = request.Path.Value;
            var fileSystem = _options.StaticFileOptions.FileSystem;
            if ((request.Method == "GET" || request.Method == "HEAD") && fileSystem.TryGetFileInfo(path, out var file))
            {
                if (file.IsDirectory)
                {
                    file = _options.EnableDefaultFiles ? FindDefaultFile(fileSystem, path) : null;
                    if (file != null && !path.EndsWith("/"))
                    {
                        // A folder asked for without its trailing slash: its page's relative links need it.
                        context.Response.StatusCode = 301;
                        context.Response.Headers["Location"] = request.Uri.AbsolutePath + "/" + request.Uri.Query;
                        return;
                    }
                }
                if (file != null && await Serve(context, file))
                    return;
            }
            await Next.Invoke(context);
        }

        private IFileInfo FindDefaultFile(IFileSystem fileSystem, string folder)
        {
            foreach (var name in _options.DefaultFilesOptions.DefaultFileNames)
            {
                if (fileSystem.TryGetFileInfo(folder.TrimEnd('/') + "/" + name, out var file) && !file.IsDirectory)
                    return file;
            }
            return null;
        }

        private async Task<bool> Serve(IOwinContext context, IFileInfo file)
        {
            var response = context.Response;
            if (!_contentTypes.TryGetValue(Path.GetExtension(file.Name), out var contentType))
            {
                if (!_options.StaticFileOptions.ServeUnknownFileTypes)
                    return false;
                contentType = "application/octet-stream";
            }
            // There is no ETag, Last-Modified, range or conditional-request handling, unlike
            // Katana, which can answer 304 or 206; every hit here is a full 200.
            response.StatusCode = 200;
            response.ContentType = contentType;
            // HEAD too: the host sends the length without the body.
            using (var stream = file.CreateReadStream())
                await stream.CopyToAsync(response.Body);
            return true;
        }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options) => app.Use(typeof(FileServerMiddleware), options);
    }
}
