using PelvoNia.Web.TELLETIX.Authentication.Token;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    /// <summary>
    /// Issues, reads and expires the payload tokens stored in the PayloadToken table.
    /// </summary>
    public interface IPayloadToken<T> where T : PayloadToken
    {
        bool EnsureExpire(string tokenID);
        T GenerateToken(T payload);
        T GetToken(string tokenID);
        bool ValidateToken(string tokenID);
        TokenContext<T> GetContext();
    }
}
