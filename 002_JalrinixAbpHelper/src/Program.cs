/*
 * Entry point: it sets up Serilog with console output and a daily rolling file, starts
 * AbpHelperModule on Autofac, and hands the raw arguments to the ABP CliService, which dispatches
 * to the registered update or merge command. The exit code is 0 when the run completes and 1 when
 * an exception escapes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Jalrinix.AbpHelper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.Cli;

/*
  示例：
  1. abp update -v 4.4.3 -hv 4.2.0 -f ..\sample_service
  2. abp merge -s D:\online\service\sample\xxxxx -t sample 
*/
namespace Jalrinix.AbpHelper
{
    public class Program
    {
        public async static Task<int> Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
                .Enrich.FromLogContext()
                .WriteTo.Async(c => c.File("Logs/.txt", rollingInterval: RollingInterval.Day))
                .WriteTo.Console()
                .CreateLogger();

            try
            {
                Log.Information("Starting console host.");
                using (var application = AbpApplicationFactory.Create<AbpHelperModule>(options =>
                {
                    options.UseAutofac();
                    options.Services.AddLogging(c => c.AddSerilog());
                }))
                {
                    // Initialize must run before CliService is resolved, so that module
                    // configuration, including the trimmed command table, is in place.
                    application.Initialize();

                    await application.ServiceProvider
                        .GetRequiredService<CliService>()
                        .RunAsync(args);
 
                    application.Shutdown();
                }

                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Host terminated unexpectedly!");
                return 1;
            }
            finally
            {
                // Flushing in finally makes sure buffered asynchronous file writes reach the log
                // on both exit paths.
                Log.CloseAndFlush();
            }
        }
   
    }
}
