/*
 * Options type for the token scheme, adding nothing to AuthenticationSchemeOptions.
 */
using Microsoft.AspNetCore.Authentication;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class JwtTokenAuthenticationOption :AuthenticationSchemeOptions
    {

        public JwtTokenAuthenticationOption() { }

    }
}
