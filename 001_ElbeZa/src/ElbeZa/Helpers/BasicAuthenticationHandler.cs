/*
 * Authenticates requests for an ASP.NET Core scheme by checking only whether an Authorization
 * header is present, and issues a ticket whose identity carries no claims, under the scheme name.
 * The _fail flag carries the outcome of HandleAuthenticateAsync over to HandleChallengeAsync. When
 * the header was missing, the challenge is left to the base handler; otherwise a WWW-Authenticate
 * value of Basic is added first.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.Net.Http.Headers;

namespace ElbeZa.Helpers
{
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private bool _fail;
        public BasicAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        ISystemClock clock)
        : base(options, logger, encoder, clock)
        {
            _fail = false;
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (_fail)
            {
                await base.HandleChallengeAsync(properties);
            }
            else
            {
                // Set before the base call, which by default answers with status 401.
                Response.Headers[HeaderNames.WWWAuthenticate] = "Basic";
                await base.HandleChallengeAsync(properties);
            }
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Reset on each call so that an earlier result cannot change the next challenge.
            _fail = false;
            if (!Request.Headers.ContainsKey(HeaderNames.Authorization))
            {
                _fail = true;
                return AuthenticateResult.Fail("Missing Authorization Header");
            }

            var claims = new Claim[0];
            var claimsIdentity = new ClaimsIdentity(claims, Scheme.Name);
            var ticket = new AuthenticationTicket(new ClaimsPrincipal(claimsIdentity), Scheme.Name);
            return AuthenticateResult.Success(ticket);
        }
    }
}
