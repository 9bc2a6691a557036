/*
 * Tests two registration paths. ServiceContainer stores entries of class, interface and lifetime
 * and ignores a class it already holds. Assembly scanning adds classes that carry the Service
 * attribute to a ServiceCollection. MemoryLimitFor builds a provider around an in-memory
 * configuration to check how AddMemoryCleanUp derives the restart and cleanup thresholds from
 * MemoryLimit.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PelvoNia.Configuration;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Extension;
using PelvoNia.Web.TELLETIX.Services;
using Xunit;
using LifeTime = PelvoNia.Web.TELLETIX.LifeTime;

namespace Backend.Tests.Web
{
    public interface IGradeBook { }

    [Service(LifeTime.Singleton)]
    public class GradeBook : IGradeBook { }

    /// <summary>
    /// Without a lifetime argument, scanning registers this as Scoped under its own type.
    /// </summary>
    [Service]
    public class TimeTable { }

    public class ServiceRegistrationTests
    {
        /// <summary>
        /// Neither class carries the attribute, so scanning must skip them.
        /// </summary>
        private class Roster { }
        private class SortedRoster : Roster { }

        [Fact]
        public void ServiceContainerKeepsTheFirstRegistrationOfEachClass()
        {
            var container = new ServiceContainer();

            container.AddScope<GradeBook, IGradeBook>();
            // This second GradeBook registration is dropped, and the Scope entry stays.
            container.AddTransient<GradeBook>();
            container.AddSignleton(typeof(TimeTable), typeof(TimeTable));
            // The factory's result decides Class, so the entry is SortedRoster under Roster.
            container.AddTransient<Roster>(() => new SortedRoster());
            Assert.Equal(new[] { (typeof(GradeBook), typeof(IGradeBook), LifeTime.Scope), (typeof(TimeTable), typeof(TimeTable), LifeTime.Singleton), (typeof(SortedRoster), typeof(Roster), LifeTime.Transient) },
                container.Select(s => (s.Class, s.Interface, s.LifeTime)));

            container.Remove<GradeBook>();
            container.Remove(new SortedRoster());
            Assert.Equal(typeof(TimeTable), Assert.Single(container).Class);
        }

        [Fact]
        public void AddRuntimeServiceRegistersServiceClassesOnceWithTheirLifetime()
        {
            // The earlier Transient GradeBook entry must not survive beside the scanned Singleton
            // one.
            var services = new ServiceCollection().AddTransient<GradeBook>();

            // Both calls scan the same assembly, yet each class ends up registered once.
            services.AddRuntimeService<ServiceRegistrationTests>().AddRuntimeService(typeof(GradeBook).Assembly);

            var gradeBook = Assert.Single(services, d => d.ImplementationType == typeof(GradeBook));
            Assert.Equal((typeof(IGradeBook), ServiceLifetime.Singleton), (gradeBook.ServiceType, gradeBook.Lifetime));
            var timeTable = Assert.Single(services, d => d.ImplementationType == typeof(TimeTable));
            Assert.Equal((typeof(TimeTable), ServiceLifetime.Scoped), (timeTable.ServiceType, timeTable.Lifetime));
            Assert.Null(services.FirstOrDefault(d => d.ImplementationType == typeof(Roster)));
        }

        private static (MemoryLimit limit, IConfiguration configuration) MemoryLimitFor(object memoryLimit)
        {
            var configuration = new Configuration(new ConfigurationOption());
            if (memoryLimit != null) configuration.Add("MemoryLimit", memoryLimit);
            // The factory returns this same instance, so the test can see what the memory services
            // write to it.
            var provider = new ServiceCollection().AddLogging().AddScoped<IConfiguration>(_ => configuration).AddMemoryCleanUp().BuildServiceProvider();
            Assert.Contains(provider.GetServices<IHostedService>(), s => s is MemoryCleanupService);
            return (provider.GetRequiredService<MemoryLimit>(), configuration);
        }

        [Fact]
        public void MemoryLimitSetsCleanupEightyMbBelowTheRestartLimit()
        {
            var (configured, _) = MemoryLimitFor(600);
            var (small, _) = MemoryLimitFor(60);
            var (unparsable, _) = MemoryLimitFor("lots");
            var (missing, configuration) = MemoryLimitFor(null);

            Assert.Equal((600L, 520L), (configured.RestartThresholdMb, configured.CleanupThresholdMb));
            // Sixty minus 80 would be negative, so here the cleanup threshold equals the restart
            // value.
            Assert.Equal((60L, 60L), (small.RestartThresholdMb, small.CleanupThresholdMb));
            // Unparsable text falls back to 480, as a missing key does, and cleanup stays 80 below
            // it.
            Assert.Equal((480L, 400L), (unparsable.RestartThresholdMb, unparsable.CleanupThresholdMb));
            Assert.Equal((480L, 400L), (missing.RestartThresholdMb, missing.CleanupThresholdMb));
            // With the key missing, the default is written back into configuration.
            Assert.Equal("480", configuration["MemoryLimit"]);
        }
    }
}
