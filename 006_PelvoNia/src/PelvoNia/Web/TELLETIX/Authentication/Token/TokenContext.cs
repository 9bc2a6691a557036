using PelvoNia.EntityFramework;
using PelvoNia.Web.TELLETIX.Authentication.Payload;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class TokenContext<PayloadToken>: ApplicationContext where PayloadToken : PelvoNia.Web.TELLETIX.Authentication.Payload.PayloadToken
    {
        public TokenContext(DatabaseOptions dbContextOptions) :base(dbContextOptions) { }

        public EntityFramework.DbSet<JsonToken> JsonToken { get; set; }
        public EntityFramework.DbSet<PayloadToken> Payload { get; set; }

    }
}
