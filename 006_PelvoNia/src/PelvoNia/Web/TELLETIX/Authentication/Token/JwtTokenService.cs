/*
 * Stores and reads JsonToken records in TokenContext: issuing one unexpired token per user,
 * looking tokens up by GUID id, checking expiry and marking them expired. Lookup, validation and
 * expiry share GetToken, so malformed or unknown ids always end in an AuthException.
 */
using PelvoNia.EntityFramework.V3;
using PelvoNia.Web.TELLETIX.Authentication.Payload;
using PelvoNia.Web.TELLETIX.Http;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class JwtTokenService<TPayload> : IJwtToken where TPayload : PayloadToken
    {


        private TokenContext<TPayload> tokenContext;
        private DateFormatter _dateFormatter;
       

        public JwtTokenService(TokenContext<TPayload> tokenContext, DateFormatter dateFormatter)
        {
            this.tokenContext = tokenContext;
            _dateFormatter = dateFormatter;
        }

       

        /// <summary>
        /// Throws through GetToken for a bad id; otherwise sets IsExpire and UpdatedAt and passes
        /// the record to Update, then returns true.
        /// </summary>
        public bool EnsureExpire(string tokenID)
        {
            if (string.IsNullOrEmpty(tokenID)) throw new AuthException("tokenID can not be null or empty", "");
            
            var tk = GetToken(tokenID);
            tk.IsExpire = true;
            tk.UpdatedAt = _dateFormatter.Convert();

            tokenContext.JsonToken.Update(tk);

            return true;
        }

        /// <summary>
        /// Each user has at most one unexpired token through this method: if one exists it is
        /// returned and the bearerToken and status arguments are ignored. An empty userId or
        /// bearerToken throws before any query.
        /// </summary>
        public JsonToken GenerateToken(string userId, string bearerToken,string status)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(bearerToken)) throw new AuthException("the userId and bearer token can not be null or empty", "");

            var tk = tokenContext.JsonToken.FirstOrDefault(x => x.Id == userId && x.IsExpire == false);
            if (tk == null)
            {
                JsonToken newToken = new JsonToken()
                {
                    Bearer = bearerToken,
                    CreatedAt = _dateFormatter.Convert(),
                    UpdatedAt = _dateFormatter.Convert(),
                    IsExpire = false,
                    Status = status,
                    Id = userId,
                };
                tokenContext.JsonToken.Add(newToken);
            
                // Reads back the newly added record by user id and a CreatedAt no earlier than the
                // one just stamped.
                return tokenContext.JsonToken.FirstOrDefault(x => x.Id == newToken.Id && x.CreatedAt >= newToken.CreatedAt);
            }
            else
            {
                return tk;

            }

        }

        /// <summary>
        /// Empty id, id that is not a GUID, and no stored match each raise an AuthException, in
        /// that order.
        /// </summary>
        public JsonToken  GetToken(string tokenID)
        {
            if (string.IsNullOrEmpty(tokenID)) throw new AuthException("tokenID can not be null or empty", "");

            bool IsTokenID = Guid.TryParse(tokenID,out _);
            if (!IsTokenID) throw new AuthException("invalid  token", "");


            var tk = tokenContext.JsonToken.FirstOrDefault(x => x.TokenID == tokenID);

            if (tk == null) throw new AuthException("the tokenID can not be found!!!", "");


            return tk;
           
        }

     



        /// <summary>
        /// Returns true or throws; an expired token raises instead of returning false.
        /// </summary>
        public bool ValidateToken(string tokenID)
        {

            var tk = GetToken(tokenID);

            if (tk.IsExpire) throw new AuthException("the token is expired. Expired token can not be used", "");

            return true;
        }

    }
}
