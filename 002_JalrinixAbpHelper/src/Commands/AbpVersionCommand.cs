/*
 * Implements the update CLI command. It reads a project folder from -f or --folder, the ABP
 * version from -v or --version and the hversion value from -hv or --hversion, then passes all
 * three to AbpProjectHelper.UpdateAbpVersion, which rewrites the csproj files found under the
 * folder. The work runs synchronously, so the task is complete once every file is processed.
 */
using Jalrinix.AbpHelper.AbpVersion;
using System.Text;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Cli.Args;
using Volo.Abp.Cli.Commands;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AbpHelper.Commands
{
    public class AbpVersionCommand : IConsoleCommand, ITransientDependency
    {      
        public async Task ExecuteAsync(CommandLineArgs commandLineArgs)
        {
            //https://docs.abp.io/en/abp/6.0/CLI
            //https://docs.abp.io/en/abp/6.0/CLI-Plugins

            //https://github.com/abpframework/abp/blob/dev/framework/src/Volo.Abp.Cli.Core/Volo/Abp/Cli/Commands/UpdateCommand.cs

            //获取命令行参数
            var folder = commandLineArgs.Options.GetOrNull(Options.Folder.Short, Options.Folder.Long);
            var version = commandLineArgs.Options.GetOrNull(Options.Version.Short, Options.Version.Long);
            var hversion = commandLineArgs.Options.GetOrNull(Options.HVersion.Short, Options.HVersion.Long);

            // All three values are required. If any one is missing or empty, nothing runs and no
            // message is shown. The version value goes to ABP packages and hversion to the
            // internally prefixed ones.
            if (!folder.IsNullOrEmpty() && !version.IsNullOrEmpty() && !hversion.IsNullOrEmpty())
            {
                AbpProjectHelper.UpdateAbpVersion(folder,version,hversion);
            }
       
            await Task.CompletedTask;
        }

        public string GetShortDescription()
        {
            return "abp 版本升级";
        }


        public string GetUsageInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("");
            sb.AppendLine("Usage:");
            sb.AppendLine("");
            sb.AppendLine("    abp <command> <target> [options]");
            sb.AppendLine("");
            sb.AppendLine("Command List:");
            sb.AppendLine("");

            return sb.ToString();
        }



        /// <summary>
        /// Short and long names for each option. GetOrNull checks both names and returns null when
        /// neither is given.
        /// </summary>
        public static class Options
        {
            public static class Folder
            {
                public const string Short = "f";
                public const string Long = "folder";
            }
            public static class Version 
            {
                public const string Short = "v";
                public const string Long = "version";
            }
            public static class HVersion
            {
                public const string Short = "hv";
                public const string Long = "hversion";
            }
        }
    }
}
