using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// User authentication data container
    /// </summary>
    public class UserToken
    {
        /// <summary>
        /// User Id
        /// </summary>
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        [JsonProperty("user_name")]
        public string UserName { get; set; }

        /// <summary>
        /// User role
        /// </summary>
        [JsonProperty("user_role")]
        public string UserRole { get; set; }

        /// <summary>
        /// Client IP address
        /// </summary>
        [JsonIgnore]
        // without this convert to token and deserialize back to UserToken fails that why Claims are created in this class
        public string IpAddress { get; set; }

        /// <summary>
        /// Session Id
        /// </summary>
        [JsonIgnore]
        // without this convert to token and deserialize back to UserToken fails that why Claims are created in this class
        public int AdmSessionId { get; set; }

        /// <summary>
        /// Refresh token
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Jwt token
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// IpAddress and AdmSessionId are left out of JSON, so they reach the client only inside
        /// the access token claims.
        /// </summary>
        public UserToken(int userId, string userName, string userRole, string ipAddress, int admSessionId)
        {
            UserId = userId;
            UserName = userName;
            UserRole = userRole;
            IpAddress = ipAddress;
            AdmSessionId = admSessionId;

            // Both tokens stay null until CreateRefreshToken and CreateAccessToken are called.
            RefreshToken = null;
            AccessToken = null;
        }

        /// <summary>
        /// Generate refresh token
        /// </summary>
        /// <param name="size">Token size in bytes</param>
        public void CreateRefreshToken(int size = 32)
        {
            // create a crypto-secure array of bytes and convert it to a Base64 string
            // Base64 is used so that it can go through a network transmission
            var bytes = new byte[size];

            // use RandomNumberGenerator to fill the array with random bytes
            using RandomNumberGenerator rng = RandomNumberGenerator.Create();
            // A negative size throws when the array is allocated, and a size of zero yields an
            // empty string.
            rng.GetBytes(bytes);

            // Example: 32 bytes encode to 44 characters ending in one '='. The output may contain
            // '+' and '/', so it needs escaping when placed in a URL.
            RefreshToken = Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Generate Jwt token
        /// </summary>
        /// <param name="secretKey">Encryption key</param>
        /// <param name="licenceId">User licence Id</param>
        public void CreateAccessToken(string secretKey, int licenceId)
        {
            var tokenHandler = new JwtSecurityTokenHandler();

            // The validating side must also encode the secret as ASCII. Any non-ASCII character
            // becomes '?', so the key bytes would differ from a UTF-8 encoding of the same secret.
            var tokenKey = Encoding.ASCII.GetBytes(secretKey);

            var credentials = new SigningCredentials(
                new SymmetricSecurityKey(tokenKey),
                "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256"
            );

            // The access token expires three minutes after it is issued, measured in UTC.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = CreateClaims(licenceId),
                Expires = DateTime.UtcNow.AddMinutes(3),
                SigningCredentials = credentials
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            AccessToken = tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Create user claims
        /// </summary>
        /// <param name="licenceId">User licence Id</param>
        private ClaimsIdentity CreateClaims(int licenceId)
        {
            // Claim rejects a null value, so UserName, UserRole and IpAddress must be set before
            // an access token is created. Readers look up these claims by their type names.
            return new ClaimsIdentity(new Claim[] {
                new Claim(ClaimTypes.NameIdentifier, UserId.ToString()),
                new Claim(ClaimTypes.Name, UserName),
                new Claim(ClaimTypes.Role, UserRole),
                new Claim("ip_address", IpAddress),
                new Claim("licence_id", licenceId.ToString()),
                new Claim("adm_session_id", AdmSessionId.ToString())
                });
        }
    }
}
