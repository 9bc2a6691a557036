/*
 * Registers one Email built from the given options; the factory returns that same instance, so
 * every scope resolves the one object.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PelvoNia.Mail
{
    public class EmailDependancyService
    {
        public EmailDependancyService()
        {
        }

        public void ConfigureService(Microsoft.Extensions.DependencyInjection.IServiceCollection services, EmailOptions emailOptions)
        {
            var email = new Email(emailOptions);
            services.AddScoped<IEmail, Email>(provider => email);
        }
    }

}
