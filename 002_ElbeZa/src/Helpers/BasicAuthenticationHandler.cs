/*
 * Performs HTTP Basic authentication. HandleAuthenticateAsync decodes the Authorization header
 * into user name and password and hands them to the auth service, together with the client IP, the
 * Fast-Id header, a session action from the query string and a flag that is false for paths
 * containing /shared_data. Failures are recorded through FailReason in handler fields, which
 * HandleChallengeAsync reads afterwards to add Fail-Reason headers and to choose between a
 * challenge and a forbidden response.
 */
using ElbeZa.Entities;
using ElbeZa.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.Net.Http.Headers;

namespace ElbeZa.Helpers
{
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IAuthService _authService = null;
        /// <summary>
        /// Empty means no failure was recorded by the latest authenticate call; the code stays 0
        /// unless the service threw an HttpResponseException.
        /// </summary>
        private string _failReason;
        private int _failReasonCode;

        public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, Microsoft.Extensions.Logging.ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder, 
            ISystemClock clock, IAuthService authService) : base(options, logger, encoder, clock)
        {
            _authService = authService;
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (!string.IsNullOrEmpty(_failReason))
            {
                // Percent-encoding keeps non-ASCII characters in the message out of the raw header
                // value.
                Response.Headers["Fail-Reason"] = Uri.EscapeUriString(_failReason);
                Response.Headers["Fail-Reason-Code"] = _failReasonCode.ToString();

                // A reason containing this text gets the base forbidden response instead of the
                // base challenge.
                if (_failReason.Contains("Brak licencji"))
                {
                    await base.HandleForbiddenAsync(properties);
                }
                else
                {
                    await base.HandleChallengeAsync(properties);
                }
                
            }
            else
            {
                // Runs only when no failure reason was recorded.
                Response.Headers[HeaderNames.WWWAuthenticate] = $"Basic";
                await base.HandleChallengeAsync(properties);
            }
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Reset so the challenge reports only this attempt.
            _failReason = "";
            _failReasonCode = 0;

            if (!Request.Headers.ContainsKey(HeaderNames.Authorization))
            {
                return AuthenticateResult.Fail(FailReason("Missing Authorization Header"));
            }
            else
            {
                ClaimsIdentity identity = null;

                try
                {
                    // A malformed header, a missing parameter or invalid Base64 throws here and
                    // ends in the catch below.
                    var authHeader = AuthenticationHeaderValue.Parse(Request.Headers[HeaderNames.Authorization]!);
                    var credentialBytes = Convert.FromBase64String(authHeader.Parameter!);
                    // Splitting into at most two parts keeps colons in the password: "bob:a:b"
                    // gives "bob" and "a:b". Without a colon there is one part, identity stays
                    // null and the result is "Invalid Username or Password".
                    var credentials = Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);

                    if (credentials.Length > 1)
                    {
                        var username = credentials[0];
                        var password = credentials[1];

                        HostInfo hostInfo = Utils.GetHostInfo(this.Request.HttpContext.Connection);
                        Request.Headers.TryGetValue("Fast-Id", out var passwordExpired);

                        // Case-insensitive match on the path; only these requests pass false as
                        // the last argument.
                        bool isNoteRequestService = Request.Path.ToString().ToLower().Contains("/shared_data");
                        identity = _authService.UserAuthenticate(Scheme.Name, username, password, passwordExpired!, hostInfo.Ip, Utils.SessionActionFromQueryString(Request.QueryString), !isNoteRequestService);

                    }
                }
                catch (Exception exception)
                {
                    if (exception is HttpResponseException httpResponseException)
                    {
                        _failReasonCode = httpResponseException.StatusCode;
                    }

                    return AuthenticateResult.Fail(FailReason(Utils.ReadFullErrorMessage(exception)));
                }

                if (identity == null)
                {
                    return AuthenticateResult.Fail(FailReason("Invalid Username or Password"));
                }
                else
                {
                    var ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name);
                    return AuthenticateResult.Success(ticket);
                }
            }
        }

        /// <summary>
        /// Records the reason for HandleChallengeAsync and returns it, so one call also supplies
        /// the Fail message.
        /// </summary>
        private string FailReason(string failReason)
        {
            _failReason = failReason;
            return failReason;
        }        
    }
}
