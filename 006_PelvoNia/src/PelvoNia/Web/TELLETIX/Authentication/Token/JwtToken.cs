namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    /// <summary>
    /// Registered per scope by AddTokenAuthentication; it carries no members of its own.
    /// </summary>
    public class JwtToken
    {
    }
}
