/*
 * Immutable refresh token tied to an AdmSessionId session and a client address, reporting itself
 * active until it expires.
 */
namespace ElbeZa.Entities
{
    public class RefreshToken
    {
        public string Token { get; }
        public DateTime Expires { get; }
        public int AdmSessionId { get; }
        public string RemoteIpAddress { get; }
        /// <summary>
        /// Compared against UtcNow, so Expires must be given in UTC; the token still counts as
        /// active at the exact expiry instant.
        /// </summary>
        public bool Active
        {
            get
            {
                return DateTime.UtcNow <= Expires;
            }
        }

        public RefreshToken(string token, DateTime expires, int admSessionId, string remoteIpAddress)
        {
            Token = token;
            Expires = expires;
            AdmSessionId = admSessionId;
            RemoteIpAddress = remoteIpAddress;
        }
    }
}
