/*
 * Data context that exposes the JsonToken and payload token sets used by JwtTokenService and
 * PayloadService. It is generic over the payload type so callers can store a derived payload
 * entity.
 */
using PelvoNia.EntityFramework;
using PelvoNia.Web.TELLETIX.Authentication.Payload;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class TokenContext<TPayload>: ApplicationContext where TPayload : PayloadToken
    {
        public TokenContext(DatabaseOptions dbContextOptions) :base(dbContextOptions) { }

        public EntityFramework.DbSet<JsonToken> JsonToken { get; set; }
        /// <summary>
        /// Holds TPayload rows, which derive from PayloadToken.
        /// </summary>
        public EntityFramework.DbSet<TPayload> Payload { get; set; }

    }
}
