namespace ElbeZa.Entities
{
    /// <summary>
    /// An expired access token handed in with its refresh token for a new pair.
    /// </summary>
    public class ExchangeRefreshToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
