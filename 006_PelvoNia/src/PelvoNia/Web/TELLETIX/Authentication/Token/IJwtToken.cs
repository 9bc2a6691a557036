namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    /// <summary>
    /// Issues, reads and expires the tokens stored in the JsonToken table.
    /// </summary>
    public interface IJwtToken
    {
        bool EnsureExpire(string tokenID);
        JsonToken GenerateToken(string userId, string bearerToken, string status);
        JsonToken GetToken(string tokenID);
        bool ValidateToken(string tokenID);
    }
}
