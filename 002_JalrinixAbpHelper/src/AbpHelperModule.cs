/*
 * Sets up a module that runs on Autofac and the ABP CLI core, and narrows the CLI command table to
 * two entries: update runs AbpVersionCommand and merge runs AbpProjMergeCommand.
 */
using System.Net.Http;
using Jalrinix.AbpHelper.Commands;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.Cli;
using Volo.Abp.Cli.Commands;
using Volo.Abp.Modularity;

namespace Jalrinix.AbpHelper
{
    [DependsOn(
        typeof(AbpAutofacModule),
        typeof(AbpCliCoreModule)
    )]
    public class AbpHelperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            Configure<AbpCliOptions>(options =>
            {
                // Clearing first removes any commands already registered, so no other command name
                // resolves.
                options.Commands.Clear();
                options.Commands["update"] = typeof(AbpVersionCommand);
                options.Commands["merge"] = typeof(AbpProjMergeCommand);
            });
        }
    }
}
