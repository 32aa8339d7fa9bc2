namespace ElbeZa.Services
{
    /// <summary>
    /// The ADM session ids revoked while the server runs, kept in memory.
    /// </summary>
    public class AdmSessionService : IAdmSessionService
    {
        private readonly HashSet<string> _revoked = new HashSet<string>();

        public void revokeAdmSession(int id)
        {
            lock (_revoked) _revoked.Add(id.ToString());
        }

        public bool isAdmSessionRevoked(string id)
        {
            lock (_revoked) return _revoked.Contains(id);
        }

        public bool isRevokedListEmpty()
        {
            lock (_revoked) return _revoked.Count == 0;
        }
    }
}
