/*
 * Manages payload token records in TokenContext: issuing them, looking them up by GUID id,
 * checking expiry and marking them expired. Lookup, validation and expiry share GetToken, so every
 * operation on an id rejects empty, non-GUID and unknown ids with an AuthException before doing
 * anything else. Timestamps come from the injected DateFormatter.
 */
using PelvoNia.EntityFramework.V3;
using PelvoNia.Web.TELLETIX.Authentication.Token;
using PelvoNia.Web.TELLETIX.Http;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    public class PayloadService<TPayload> : IPayloadToken<TPayload> where TPayload : PayloadToken
    {


        /// <summary>
        /// Context shared by every method here; GetContext hands the same instance to callers.
        /// </summary>
        private TokenContext<TPayload> tokenContext;
        private DateFormatter _dateFormatter;
       

        public PayloadService(TokenContext<TPayload> tokenContext, DateFormatter dateFormatter)
        {
            this.tokenContext = tokenContext;
            _dateFormatter = dateFormatter;
        }

        /// <summary>
        /// Throws through GetToken for an unknown or malformed id; otherwise sets IsExpire and
        /// UpdatedAt and passes the record to Update. It returns true on every path that does not
        /// throw.
        /// </summary>
        public bool EnsureExpire(string tokenID)
        {
            if (string.IsNullOrEmpty(tokenID)) throw new AuthException("tokenID can not be null or empty", "");
            
            var tk = GetToken(tokenID);
            tk.IsExpire = true;
            tk.UpdatedAt = _dateFormatter.Convert();

            tokenContext.Payload.Update(tk);

            return true;
        }

        /// <summary>
        /// When the payload carries a TokenID that matches an unexpired stored record, that record
        /// is returned unchanged and nothing is added. A missing, unknown or expired id leads to a
        /// new record.
        /// </summary>
        public TPayload GenerateToken(TPayload payload)
        {

            if (!string.IsNullOrEmpty(payload.TokenID)) {
                var tk = tokenContext.Payload.FirstOrDefault(x => x.TokenID == payload.TokenID);
                if (tk != null)
                {
                    if (!tk.IsExpire)  return tk;
                }
            }

            payload.CreatedAt = _dateFormatter.Convert();
            payload.UpdatedAt = _dateFormatter.Convert();

            tokenContext.Payload.Add(payload);
           
            // Reads back the stored record whose CreatedAt equals the stamp set above.
            return tokenContext.Payload.FirstOrDefault(x=>x.CreatedAt == payload.CreatedAt);


           

        }

        /// <summary>
        /// Checks run in order: empty id, id that is not a GUID, then no stored match. For example
        /// "abc" fails Guid.TryParse and raises "invalid token" without querying.
        /// </summary>
        public TPayload  GetToken(string tokenID)
        {
            if (string.IsNullOrEmpty(tokenID)) throw new AuthException("tokenID can not be null or empty", "");

            bool IsTokenID = Guid.TryParse(tokenID,out _);
            if (!IsTokenID) throw new AuthException("invalid token", "");


            var tk = tokenContext.Payload.FirstOrDefault(x => x.TokenID == tokenID);

            if (tk == null) throw new AuthException("the tokenID can not be found!!!", "");

           

            return tk;
           
        }

     



        /// <summary>
        /// Never returns false: an invalid, unknown or expired id raises an AuthException instead.
        /// </summary>
        public bool ValidateToken(string tokenID)
        {

            var tk = GetToken(tokenID);

            if (tk.IsExpire) throw new AuthException("the token is expired. Expired token can not be used", "");

            return true;
        }

        public TokenContext<TPayload> GetContext()
        {
            return tokenContext;
        }

    }
}
