/*
 * Contract for revoking admin sessions and querying the revoked-session list.
 */
namespace ElbeZa.Services
{
    public interface IAdmSessionService
    {
        void revokeAdmSession(int id);
        bool isAdmSessionRevoked(string id);
        bool isRevokedListEmpty();
    }
}
