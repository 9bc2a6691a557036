/*
 * Checks the antiforgery token of a non-GET request whose route enables antiforgery, resolving
 * IAntiforgery from a new request-service scope and blocking on its async check.
 */
namespace PelvoNia.Web.TELLETIX.Http;

using Microsoft.Extensions.DependencyInjection;
using System;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;

public class Antiforgery
{
    public static void validateAntiforgery(HttpContext context, Route route)
    {
        try
        {
            if (route.EnableAntiforgery && route.Method != RouteMethod.GET)
            {
                var antiforgery = context.RequestServices.CreateScope().ServiceProvider.GetRequiredService<IAntiforgery>();

                var isValidated = antiforgery.IsRequestValidAsync(context).Result;

                if (isValidated == false)
                {
                    throw new APIException("Antiforgery token can not be validated", string.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure, including the APIException thrown above, is rethrown as a
            // WebException that keeps only the message.
            throw new WebException(ex.Message, string.Empty);
        }
    }
}
