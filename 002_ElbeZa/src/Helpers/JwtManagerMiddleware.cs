/*
 * Rejects requests whose token belongs to a revoked session. Once IAdmSessionService holds any
 * revoked ids, every request outside a fixed list of paths must carry an adm_session_id claim
 * whose value is not revoked. Otherwise it gets a 403 with a text body and the rest of the
 * pipeline is skipped. The claim is read from HttpContext.User, so it is only present when
 * UseJwtManagerMiddleware is registered after authentication has run.
 */
using ElbeZa.Entities;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using ElbeZa.Services;
using Microsoft.Extensions.Primitives;

namespace ElbeZa.Helpers
{
    /// <summary>
    /// Klasa sluzy do zablokowania dzialania tokena z poziomu api jesli nastapilo recznie 
    /// wylogowanie z poziomu programu CylaVia. Inne elementy jak wylogowanie automatyczne, 
    /// usuniecie uzytkownika przez admina z listy, zablokowania konta sa wykrywane przez end-pointy
    /// </summary>
    public class JwtManagerMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IAdmSessionService _admSessionService;
        /// <summary>
        /// Paths are matched by lowercased substring, not exactly, so "/api/login" or
        /// "/logs/export" are exempt as well.
        /// </summary>
        private readonly List<string> _jwtIgnoreList = new() { "/login", "/logout", "/symbole_rastrowe", "/refreshtoken", "/logs", "/shared_data" };

        public JwtManagerMiddleware(RequestDelegate next, IAdmSessionService admSessionService)
        {
            _next = next;
            _admSessionService = admSessionService;
        }

        public Task Invoke(HttpContext httpContext)
        {
            // An empty revoked list skips the whole check, so until something is revoked, even
            // requests without the claim pass through.
            if(!httpContext.Response.HasStarted && !_admSessionService.isRevokedListEmpty() && 
                !_jwtIgnoreList.Any(item => httpContext.Request.Path.ToString().ToLower().Contains(item)))
            {
                Claim admSessionClaim = httpContext.User.FindFirst("adm_session_id");
                // A missing claim is treated the same as a revoked session.
                if (admSessionClaim == null || _admSessionService.isAdmSessionRevoked(admSessionClaim.Value)){
                    httpContext.Response.StatusCode = 403;                                                           // 403 Forbidden
                    return httpContext.Response.WriteAsync("Brak sesji użytkownika");
                }
            }
            return _next(httpContext);
        }
    }

    public static class JwtManagerMiddlewareExtensions
    {
        public static IApplicationBuilder UseJwtManagerMiddleware(
            this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<JwtManagerMiddleware>();
        }
    }
}
