/*
 * Watches the process's private memory and tries to lower it when it grows too high. MemoryLimit
 * reads a limit in megabytes from configuration and derives two thresholds from it.
 * MemoryCleanupService samples memory every 20 seconds and, above the lower threshold, compacts
 * the memory cache and forces garbage collection. If memory is then still above the upper
 * threshold, it touches web.config, which under IIS hosting makes the server restart the
 * application; restarts are at least five minutes apart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PelvoNia.Web.TELLETIX
{
    public class MemoryLimit
    {
        const long defaultMemoryLimit = 480;
        public long RestartThresholdMb { get; }
        public long CleanupThresholdMb { get; }
        /// <summary>
        /// A missing or empty MemoryLimit falls back to 480 and is written back into configuration;
        /// an unparsable value also falls back to 480 but is not written.
        /// </summary>
        public MemoryLimit(IServiceProvider serviceProvider) {
            var configuration = serviceProvider.CreateScope().ServiceProvider
                                               .GetRequiredService<PelvoNia.Configuration.IConfiguration>();
            string memoryLimitValue= configuration["MemoryLimit"];
            long memoryLimit = 0;
            if (string.IsNullOrEmpty(memoryLimitValue))
            {
                configuration.Add("MemoryLimit", defaultMemoryLimit);
                memoryLimit = defaultMemoryLimit;
            }
            else
            {
                long numericValue;
                var parsed = long.TryParse(memoryLimitValue, out numericValue);
                if (!parsed)
                {
                    memoryLimit = defaultMemoryLimit;
                }
                else
                {
                    memoryLimit = numericValue;
                }
            }
            RestartThresholdMb = memoryLimit;
            // Cleanup starts 80 MB below the limit: 480 gives cleanup at 400 and restart at 480,
            // while 50 gives 50 for both.
            CleanupThresholdMb = memoryLimit > 80 ? memoryLimit - 80 : memoryLimit;
        }
    }
    public class MemoryCleanupService : BackgroundService
    {
        private readonly ILogger<MemoryCleanupService> _logger;
        private readonly IMemoryCache _cache;
        private readonly MemoryLimit _memoryLimit;

        private DateTime _lastRestart = DateTime.MinValue;

        public MemoryCleanupService(ILogger<MemoryCleanupService> logger, IMemoryCache cache, MemoryLimit memoryLimit)
        {
            _logger = logger;
            _cache = cache;
            _memoryLimit = memoryLimit;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // A limit of zero or below, such as a configured "0", turns monitoring off entirely.
            if (_memoryLimit.RestartThresholdMb > 0)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        long memoryMb = GetMemoryMb();

                        _logger.LogInformation("Memory usage: {Memory} MB", memoryMb);

                        if (memoryMb > _memoryLimit.CleanupThresholdMb)
                        {
                            _logger.LogWarning("High memory detected. Running cleanup...");

                            RunCleanup();
                            await Task.Delay(3000, stoppingToken);

                            long afterCleanup = GetMemoryMb();

                            _logger.LogInformation(
                                "Memory after cleanup: {Memory} MB",
                                afterCleanup);

                            if (afterCleanup > _memoryLimit.RestartThresholdMb && CanRestart())
                            {
                                _logger.LogError("Memory still high. Restarting app...");

                                await Task.Delay(2000, stoppingToken);

                                string file = Path.Combine(
                                    Directory.GetCurrentDirectory(),
                                    "web.config");

                                if (File.Exists(file))
                                {
                                    // Changing the file's timestamp is what triggers the restart;
                                    // without a web.config nothing happens.
                                    File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Memory monitor error");
                    }

                    // A cancellation during this delay throws out of ExecuteAsync and so ends the
                    // loop.
                    await Task.Delay(TimeSpan.FromSeconds(20), stoppingToken);
                }
            }
        }

        private void RunCleanup()
        {
            try
            {
                if (_cache is MemoryCache memoryCache)
                {
                    // Compact(1.0) removes all cache entries; other IMemoryCache implementations
                    // skip this step.
                    memoryCache.Compact(1.0);
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The second collection reclaims objects whose finalizers have just run.
                GC.Collect();

                _logger.LogInformation("Cleanup completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cleanup failed");
            }
        }
        private long GetMemoryMb()
        {
            // Integer division by 1048576 (1024 × 1024) truncates, so 500.9 MB reads as 500.
            return Process.GetCurrentProcess()
                .PrivateMemorySize64 / 1048576;
        }

        private bool CanRestart()
        {
            // _lastRestart starts at DateTime.MinValue, so the first check passes; the stamp is
            // set even when no web.config exists.
            if ((DateTime.UtcNow - _lastRestart).TotalMinutes < 5)
            {
                return false;
            }

            _lastRestart = DateTime.UtcNow;
            return true;
        }
    }
}
