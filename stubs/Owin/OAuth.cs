// Stands in for Microsoft.Owin.Security.OAuth (Katana): a token endpoint granting bearer tokens for a user name and password through the
// provider, and bearer authentication that makes a valid token's identity the request principal. A token is random and kept in memory
// with its identity and expiry, so tokens end when the process does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";
    }

    public class OAuthAuthorizationServerOptions
    {
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public OAuthAuthorizationServerProvider Provider { get; set; } = new OAuthAuthorizationServerProvider();
        /// <summary>Whether the token endpoint answers over plain http too.</summary>
        public bool AllowInsecureHttp { get; set; }
    }

    /// <summary>
    /// This is empty: Katana's bearer options, such as provider, token format and authentication
    /// mode, have no counterpart here, and the middleware ignores the object.
    /// </summary>
    public class OAuthBearerAuthenticationOptions
    {
    }

    /// <summary>A step the provider either validates or rejects with an OAuth error code.</summary>
    public abstract class BaseValidatingContext
    {
        public bool IsValidated { get; private set; }
        public bool HasError => Error != null;
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = ErrorDescription = null;
            return true;
        }

        public void SetError(string error, string errorDescription = null)
        {
            IsValidated = false;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    /// <summary>
    /// Unlike Katana's, this context carries no client id or request parameters, so a provider can
    /// only validate or reject without looking at the client.
    /// </summary>
    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
    }

    /// <summary>
    /// Katana's context also carries the client id and the requested scope; this one has only the
    /// two credentials.
    /// </summary>
    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
        /// <summary>The identity the token will carry.</summary>
        public ClaimsIdentity Identity { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Identity = identity;
            return Validated();
        }
    }

    /// <summary>Validates nothing by itself: a provider overrides the steps it allows.</summary>
    public class OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Only these two steps exist; Katana's provider has many more, which this stub never
        /// calls.
        /// </summary>
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);
    }

    internal class AccessTokens
    {
        private readonly ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>> _tokens = new ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>>();

        /// <summary>The one store of the app, shared by its token endpoint and its bearer authentication.</summary>
        public static AccessTokens Of(global::Owin.IAppBuilder app)
        {
            const string key = "Starfish.OAuth.AccessTokens";
            if (!app.Properties.TryGetValue(key, out var tokens))
                app.Properties[key] = tokens = new AccessTokens();
            return (AccessTokens)tokens;
        }

        public string Issue(ClaimsIdentity identity, TimeSpan lifetime)
        {
            var now = DateTime.UtcNow;
            foreach (var expired in _tokens.Where(x => x.Value.Item2 <= now).ToList())
                _tokens.TryRemove(expired.Key, out _);

            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = Tuple.Create(identity, now + lifetime);
            return token;
        }

        public ClaimsIdentity Find(string token)
            => _tokens.TryGetValue(token, out var entry) && entry.Item2 > DateTime.UtcNow ? entry.Item1 : null;
    }

    internal class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions _options;
        private readonly AccessTokens _tokens;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options, AccessTokens tokens) : base(next)
        {
            _options = options;
            _tokens = tokens;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            if (!request.Path.Equals(_options.TokenEndpointPath) || (!_options.AllowInsecureHttp && request.Scheme != Uri.UriSchemeHttps))
            {
                await Next.Invoke(context);
                return;
            }

            if (request.Method != "POST" || request.Headers["Content-Type"]?.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) != true)
            {
                await Answer(context, 400, Error("invalid_request", null));
                return;
            }

            var form = await ReadForm(request.Body);
            var client = new OAuthValidateClientAuthenticationContext();
            await _options.Provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                await Answer(context, 400, Error(client.Error ?? "invalid_client", client.ErrorDescription));
                return;
            }

            form.TryGetValue("grant_type", out var grantType);
            form.TryGetValue("username", out var userName);
            form.TryGetValue("password", out var password);
            // Only the password grant is handled, unlike Katana, which also handles
            // authorization_code, refresh_token and client_credentials and passes other grant
            // types to the provider.
            if (grantType != "password")
            {
                await Answer(context, 400, Error("unsupported_grant_type", null));
                return;
            }
            if (userName == null || password == null)
            {
                await Answer(context, 400, Error("invalid_request", null));
                return;
            }

            var grant = new OAuthGrantResourceOwnerCredentialsContext(userName, password);
            await _options.Provider.GrantResourceOwnerCredentials(grant);
            if (!grant.IsValidated || grant.Identity == null)
            {
                await Answer(context, 400, Error(grant.Error ?? "invalid_grant", grant.ErrorDescription));
                return;
            }

            await Answer(context, 200, new JObject
            {
                ["access_token"] = _tokens.Issue(grant.Identity, _options.AccessTokenExpireTimeSpan),
                ["token_type"] = "bearer",
                ["expires_in"] = (long)_options.AccessTokenExpireTimeSpan.TotalSeconds,
            });
        }

        private static JObject Error(string error, string description)
        {
            var json = new JObject { ["error"] = error };
            if (description != null)
                json["error_description"] = description;
            return json;
        }

        private static async Task Answer(IOwinContext context, int status, JObject json)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json;charset=UTF-8";
            response.Headers["Cache-Control"] = "no-cache";
            response.Headers["Pragma"] = "no-cache";
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            await response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        private static async Task<Dictionary<string, string>> ReadForm(Stream body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in (await new StreamReader(body).ReadToEndAsync()).Split('&'))
            {
                var i = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
                if (name.Length > 0 && !form.ContainsKey(name))
                    form[name] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
            }
            return form;
        }
    }

    internal class OAuthBearerAuthenticationMiddleware : OwinMiddleware
    {
        private readonly AccessTokens _tokens;

        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, OAuthBearerAuthenticationOptions options, AccessTokens tokens) : base(next)
        {
            _tokens = tokens;
        }

        public override Task Invoke(IOwinContext context)
        {
            var authorization = context.Request.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var identity = _tokens.Find(authorization.Substring(7).Trim());
                if (identity != null)
                    context.Request.User = new ClaimsPrincipal(identity);
            }
            return Next.Invoke(context);
        }
    }
}

namespace Owin
{
    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
            => app.Use(typeof(OAuthAuthorizationServerMiddleware), options, AccessTokens.Of(app));

        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
            => app.Use(typeof(OAuthBearerAuthenticationMiddleware), options, AccessTokens.Of(app));
    }
}
