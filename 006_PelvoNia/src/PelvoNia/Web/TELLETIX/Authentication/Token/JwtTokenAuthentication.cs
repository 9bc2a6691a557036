/*
 * Authentication handler for the "TokenScheme" scheme that checks a request's Authorization and
 * payload token headers against stored tokens and the user account. HandleAuthenticateAsync reads
 * the headers and tokens through HttpContext extensions, loads the user through IAccountContext,
 * applies the account and payload checks in order, and ends in ValidateToken, which builds the
 * principal. Any exception along the way becomes a failed result carrying its message. Challenge
 * and forbid only set 401 and 403 status codes.
 */
using PelvoNia.Account;
using PelvoNia.Account.AccountService;
using PelvoNia.Web.TELLETIX.Authentication.Extension;
using PelvoNia.Web.TELLETIX.Authentication.Payload;
using PelvoNia.Web.TELLETIX.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class JwtTokenAuthentication<TUser, TPayload> : AuthenticationHandler<JwtTokenAuthenticationOption> 
    where TUser : UserIdentity
    where TPayload:PayloadToken
    {
        /// <summary>
        /// Scheme name that TokenConfiguration registers and sets as the default authenticate and
        /// challenge scheme.
        /// </summary>
        public const string Schema = "TokenScheme";
        public const string Authorization = "Authorization";
        private IAccountContext<TUser> _accountContext;
        private readonly DateFormatter _dateFormatter;
      

        public JwtTokenAuthentication(DateFormatter dateFormatter ,IAccountContext<TUser> accountContext, IOptionsMonitor<JwtTokenAuthenticationOption> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock)
            :base(options, logger, encoder, clock)
        {
            _accountContext = accountContext;
            _dateFormatter = dateFormatter;
        }

     
      
     
        /// <summary>
        /// Checks run in this order and stop at the first failure: Authorization header present,
        /// JSON token found and unexpired, user exists, payload header present and token found.
        /// Admin users then succeed at once. Everyone else is checked for a disabled payload, a
        /// disabled account and an active suspension before getting a role.
        /// </summary>
        protected async override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            try
            {
                
                RequestHeader header = Context.GetRequestHeader();
                if (string.IsNullOrEmpty(header.AuthorizationToken))
               {
                    return AuthenticateResult.Fail("Unauthorized -- no Authorization token found");
                }
               

                // Resolves the stored JSON token for the request; null covers a token that cannot
                // be found.
                var jwtToken = Context.GetJsonToken();
                if (jwtToken == null)  return AuthenticateResult.Fail("Unauthorized -- invalid token.");
                


                if (jwtToken.IsExpire) return AuthenticateResult.Fail("expired token can not be validated");
                

                // The JSON token's Id is the user id that JwtTokenService.GenerateToken stored
                // with it.
                var user = await _accountContext.GetUserById(jwtToken.Id);
                if(user != null)
                {
                    
                    if (string.IsNullOrEmpty(header.PayloadToken)) 
                    {
                        return AuthenticateResult.Fail("Unauthorized -- no payload token  found");
                    }
                    
                    var payload = Context.GetPayloadToken<PayloadToken>();
                    if(payload == null) return AuthenticateResult.Fail("Unauthorized -- invalid payload token");


                    // Admin users get the payload token's role and skip the disabled and
                    // suspension checks below.
                    if(user.Role == "Admin")
                    {
                        return ValidateToken(user,payload.Role);
                    }

                    if(payload.IsDisabled) return AuthenticateResult.Fail("Your payload token has been disabled.\r\n Kindly contact the administration for more information.\r\n Thank you!");

                    // Status comparisons ignore case, so "Disabled" and "DISABLED" both match.
                    if (user.Status.Equals("disabled",StringComparison.OrdinalIgnoreCase)) return AuthenticateResult.Fail("Your account has been disabled.\r\n Kindly contact the administration for more information.\r\n Thank you!");
                    


                    if (user.Status.Equals("suspended",StringComparison.OrdinalIgnoreCase))
                    {
                        // Suspension is compared against the current time: a SuspensionDate in the
                        // future fails the request. Otherwise the user is reloaded and saved as
                        // "active" and checking continues; this reactivation happens during
                        // authentication, not in a separate job.
                        if (user.SuspensionDate > _dateFormatter.Convert())
                        {
                            return AuthenticateResult.Fail($"Your account has been suspended till {user.SuspensionDate}. \r\n Kindly try again after the suspension elapse. \r\n Thank you!");
                        }
                        else
                        {
                            // Blocks on the Result of the reload and waits for the update to
                            // finish before continuing.
                            var persistUser = _accountContext.GetUserById(user.Id).Result;
                            persistUser.Status = "active";
                            _accountContext.Update(persistUser).Wait();
                        }
                     
                    }

                    // A JSON token whose Status is "Test", in any case, gets the "Test" role
                    // instead of the user's own role.
                    if (jwtToken.Status.Equals("Test",StringComparison.OrdinalIgnoreCase))
                    {
                        return ValidateToken(user, "Test");
                    }

                    return  ValidateToken(user,user.Role);

                }
                else
                {
                    return AuthenticateResult.Fail("user can not be found");
                }

             

            }
            catch (Exception e)
            {
                // Exceptions from the headers, lookups or updates become a failed result with the
                // exception message.
                return AuthenticateResult.Fail(e.Message);
            }

        }

        /// <summary>
        /// Only sets 401; nothing is written to the body and there is no redirect.
        /// </summary>
        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Context.Response.StatusCode = StatusCodes.Status401Unauthorized;
           
            return Task.FromResult(0);
        }

        protected override Task HandleForbiddenAsync(AuthenticationProperties properties)
        {
           
            
            Context.Response.StatusCode = StatusCodes.Status403Forbidden;

            return Task.FromResult(0);
        }




        /// <summary>
        /// Builds a single-identity principal: the name claim holds DisplayName and the role claim
        /// holds the given role. These claim type URIs are the ones ClaimTypes.Name and
        /// ClaimTypes.Role use, so User.Identity.Name and role checks work. GenericPrincipal gets
        /// the same role, so IsInRole(role) returns true.
        /// </summary>
        protected AuthenticateResult ValidateToken(TUser user,string role)
        {


            List<Claim> claims = new List<Claim>();
            claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",user.DisplayName,Scheme.Name));

            claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", role));

            var identity = new ClaimsIdentity(claims, JwtTokenAuthentication<TUser,TPayload>.Schema);
            GenericPrincipal principal = new GenericPrincipal(identity,new string[] { role });
            var ticket = new AuthenticationTicket(principal, Scheme.Name);
            return AuthenticateResult.Success(ticket);
        }
    }
}
