using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin.Security.OAuth;
using Starfish.Monitor.Service.DB;

namespace Starfish.Monitor.Service.Web.Authentication
{
    /// <summary>
    /// Grants tokens for an e-mail and password (the resource owner password grant) of a user in the database.
    /// </summary>
    public class MyOAuthAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        private readonly IContextFactory _cf;

        public MyOAuthAuthorizationServerProvider(IContextFactory cf)
        {
            _cf = cf;
        }

        /// <summary>
        /// The web client has no client id or secret, so every client may ask.
        /// </summary>
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.Validated();
            return Task.FromResult(0);
        }

        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // E-mails are stored lower case and trimmed, as CreateAdmin stores them.
            var email = context.UserName.ToLowerInvariant().Trim();
            using (var c = _cf.GetContext())
            {
                var user = c.Users.SingleOrDefault(x => x.Email == email);
                if (user == null || !user.VerifyPassword(context.Password))
                {
                    context.SetError("invalid_grant", "The user name or password is incorrect.");
                    return Task.FromResult(0);
                }

                var identity = new ClaimsIdentity(OAuthDefaults.AuthenticationType);
                identity.AddClaim(new Claim(ClaimTypes.Name, user.Email));
                identity.AddClaim(new Claim(ClaimTypes.Role, user.Role));
                context.Validated(identity);
            }
            return Task.FromResult(0);
        }
    }
}
