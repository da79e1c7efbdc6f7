// Stands in for Microsoft.Owin (Katana): OwinMiddleware, IOwinContext with its request and response, PathString.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        OwinRequest Request { get; }
        OwinResponse Response { get; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(OwinRequest request, OwinResponse response)
        {
            Request = request;
            Response = response;
        }

        public OwinRequest Request { get; }
        public OwinResponse Response { get; }
    }

    public class OwinRequest
    {
        public string Method { get; set; }
        /// <summary>The full address asked for.</summary>
        public Uri Uri { get; set; }
        public string Scheme => Uri.Scheme;
        /// <summary>The unescaped path, starting with '/'.</summary>
        public PathString Path => new PathString(Uri.UnescapeDataString(Uri.AbsolutePath));
        public bool IsLocal { get; set; }
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; } = Stream.Null;
        /// <summary>Set by authentication middleware; null for an anonymous request.</summary>
        public IPrincipal User { get; set; }
    }

    public class OwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; }
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; }

        public string ContentType
        {
            get => Headers["Content-Type"];
            set => Headers["Content-Type"] = value;
        }
    }

    /// <summary>Header names are case-insensitive; a missing header reads as null; several values are joined with ", ".</summary>
    public class HeaderDictionary : Dictionary<string, string>
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// This keeps one string per name, unlike Katana's HeaderDictionary, which keeps a string
        /// array per name and joins it with ", " on read; setting a name here replaces its value.
        /// </summary>
        public new string this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public struct PathString : IEquatable<PathString>
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool Equals(PathString other) => string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PathString other && Equals(other);
        public override int GetHashCode() => Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        public override string ToString() => Value;
    }
}
