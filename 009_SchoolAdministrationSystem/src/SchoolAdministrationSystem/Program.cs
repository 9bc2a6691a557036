/*
 * Builds and runs the web host: it registers an in-memory distributed cache to back sessions, the
 * TELLETIX web API services and MVC controllers with views, and raises Kestrel's request body
 * limit. It then assembles the middleware pipeline in order, maps the default controller route and
 * adds the TELLETIX API before starting.
 */
using PelvoNia.Web.TELLETIX.Authentication;
using PelvoNia.Web.TELLETIX.Extension;
using System;
namespace SchoolAdministrationSystem
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            
            // Add services to the container.
            builder.Services.AddDistributedMemoryCache(); 

builder.Services.AddSession(options =>
{
    options.Cookie.HttpOnly = true;
    options.Cookie.IsEssential = true; // 必须开启，允许在没同意条款时使用核心Cookie
    // Sessions expire after 10 hours without a request, and the Always policy means the session
    // cookie is only sent over HTTPS.
    options.IdleTimeout = TimeSpan.FromHours(10);
    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
});
            builder.Services.AddWebApiTELLETIX();
            builder.Services.AddControllersWithViews();
            builder.WebHost.ConfigureKestrel(options =>
                {
                    // Limit in bytes for any request body, set well above the 50 MB cap that the
                    // editor upload applies itself.
                    options.Limits.MaxRequestBodySize = 624288000; 
                });
            var app = builder.Build();
            
            // Configure the HTTP request pipeline.
            if (!app.Environment.IsDevelopment())
            {
                app.UseExceptionHandler("/Home/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();

            app.UseRouting();
            // Session is added after routing and before the endpoints are mapped, so controllers
            // can read session state.
            app.UseSession();
            app.UseAuthentication();
            app.UseAuthorization();

            app.MapControllerRoute(
                name: "default",
                pattern: "{controller=Home}/{action=Index}/{id?}");
            app.UseTELLETIXApi();
            app.Run();
        }
    }
}
