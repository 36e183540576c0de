/*
 * Implements the merge CLI command. It reads the source path from -s or --source and the target
 * folder name from -t or --target, then hands both to AbpProjMergeHelper.MergeAbpProject. The work
 * runs synchronously inside ExecuteAsync, so the returned task is already complete.
 */
using Jalrinix.AbpHelper.AbpMerge;
using System;
using System.Text;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Cli.Args;
using Volo.Abp.Cli.Commands;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Threading;

namespace Jalrinix.AbpHelper.Commands
{
    public class AbpProjMergeCommand : IConsoleCommand, ITransientDependency
    {
        public async Task ExecuteAsync(CommandLineArgs commandLineArgs)
        {
            // SourcePath
            // TargetFolder
            var sourcePath = commandLineArgs.Options.GetOrNull(Options.SourcePath.Short, Options.SourcePath.Long);
            var targetFolder = commandLineArgs.Options.GetOrNull(Options.TargetFolder.Short, Options.TargetFolder.Long);

            // If either option is missing or empty, the command exits with no message and nothing
            // is merged.
            if (!sourcePath.IsNullOrEmpty() && !targetFolder.IsNullOrEmpty())
            {
                AbpProjMergeHelper.MergeAbpProject(sourcePath, targetFolder);
            }

            await Task.CompletedTask;
        }

        public string GetShortDescription()
        {
            return "Abp外部项目合并到内部";
        }

        public string GetUsageInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("");
            sb.AppendLine("Usage:");
            sb.AppendLine("");
            // The usage text is generic and lists neither this command nor its options.
            sb.AppendLine("    abp <command> <target> [options]");
            sb.AppendLine("");
            sb.AppendLine("Command List:");
            sb.AppendLine("");

            return sb.ToString();
        }


        /// <summary>
        /// Pairs short and long option names so that the lookup accepts either form.
        /// </summary>
        public static class Options
        {
            public static class SourcePath
            {
                public const string Short = "s";
                public const string Long = "source";
            }

            public static class TargetFolder
            {
                public const string Short = "t";
                public const string Long = "target";
            }
        }
    }
}
