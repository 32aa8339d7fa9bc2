/*
 * Authentication contract covering password sign-in, domain-user sign-in, issuing and refreshing
 * user tokens, logout, and mapping a cylaViaId to an admin session. Password sign-in returns a
 * ClaimsIdentity, while the domain sign-in, token creation and refresh paths return a UserToken.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    using ElbeZa.Helpers;
    using System.Security.Claims;

    public interface IAuthService
    {
        ClaimsIdentity UserAuthenticate(string schemeName, string userName, string password, string cylaViaId, string ipAddress, SessionAction sessionAction, bool checkLicence);
        UserToken DomainUserAuthenticate(string domainUserName, string ipAddress, string hostName, SessionAction sessionAction);
        /// <summary>
        /// The user id, name and licence id arrive as separate claims. admSessionId is nullable,
        /// the same type that getAdmSessionIdByCylaViaId returns.
        /// </summary>
        UserToken CreateUserToken(Claim claimUserId, Claim claimUserName, Claim claimLicenceId, string ipAddress, string hostName, int? admSessionId);
        UserToken ExchangeRefreshToken(ExchangeRefreshToken exchangeRefreshToken, HostInfo hostInfo);
        void Logout(Claim claimAdmSessionId);
        /// <summary>
        /// Nullable result: a cylaViaId may map to no admin session.
        /// </summary>
        int? getAdmSessionIdByCylaViaId(string cylaViaId);
    }
}
