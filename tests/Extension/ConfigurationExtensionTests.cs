/*
 * Tests the service-collection extensions that register a ConfigurationOption and an
 * IConfiguration reading a JSON settings file. Settings are written to a fresh temporary file, and
 * values are looked up by dotted key paths.
 */
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.Configuration;
using PelvoNia.Web.Extension;
using Xunit;

namespace Backend.Tests.Extension
{
    public class ConfigurationExtensionTests
    {
        /// <summary>
        /// Each call makes its own temporary folder, so tests never share or overwrite a settings
        /// file; the Entity Framework tests reuse this helper.
        /// </summary>
        internal static string WriteSettings(string json)
        {
            var folder = Directory.CreateTempSubdirectory("settings").FullName;
            var path = Path.Combine(folder, "appsettings.json");
            File.WriteAllText(path, json);
            return path;
        }

        private static IServiceScope Scope(IServiceCollection services) => services.BuildServiceProvider().CreateScope();

        [Fact]
        public void AddConfigurationReadsTheFileTheBuilderReturns()
        {
            var path = WriteSettings("{ \"School\": { \"Name\": \"Hill\" } }");

            // The builder's returned option is the one registered, not the one it was given.
            using var viaConfiguration = Scope(new ServiceCollection().AddConfiguration(_ => new ConfigurationOption { ConfigurationPath = path }));
            // AddConfigurationOption registers only the option, so the Configuration that reads it
            // is added by hand.
            using var viaOption = Scope(new ServiceCollection().AddConfigurationOption(o => { o.ConfigurationPath = path; return o; }).AddScoped<IConfiguration, Configuration>());

            Assert.Equal("Hill", viaConfiguration.ServiceProvider.GetRequiredService<IConfiguration>()["School.Name"]);
            // The lowercase key finds the same value as "School.Name", so lookups ignore case.
            Assert.Equal("Hill", viaOption.ServiceProvider.GetRequiredService<IConfiguration>()["school.name"]);
        }

        [Fact]
        public void AddDefaultConfigurationReadsAppsettingsFromTheWorkingDirectory()
        {
            using var scope = Scope(new ServiceCollection().AddDefaultConfiguration());

            // With no builder the path is appsettings.json in the current working directory.
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json"), scope.ServiceProvider.GetRequiredService<ConfigurationOption>().ConfigurationPath);
            // The program's appsettings.json, in the test output and in the program folder alike.
            Assert.NotNull(scope.ServiceProvider.GetRequiredService<IConfiguration>()["ConnectionStrings.ConnectionString"]);
        }
    }
}
