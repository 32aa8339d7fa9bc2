/*
 * Tracks connected users from their claims principal, recording connection ids and Oracle session
 * ids, and looks a user up by session id.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    using System.Security.Claims;

    public interface IConnectedUserService
    {
        void AddConnectedUser(ClaimsPrincipal claims, string connectionId);
        void RemoveConnectedUser(ClaimsPrincipal claims, string connectionId);
        void AddOracleSessionId(ClaimsPrincipal claims, int oracleSessionId);
        ConnectedUser GetConnectedUserBySessionId(int sessionId);
    }
}
