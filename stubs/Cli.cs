// Stand-in for the Volo.Abp.Cli.Core package, which is not served here. It holds only what the
// helper program calls: the command registry, the command interface, the parsed arguments and the
// service that runs a command.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Cli.Args;
using Volo.Abp.Cli.Commands;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Cli
{
    public class AbpCliCoreModule : AbpModule
    {
    }

    public class AbpCliOptions
    {
        /// <summary>
        /// The command name typed after the tool name, mapped to the command's type.
        /// </summary>
        public Dictionary<string, Type> Commands { get; } = new Dictionary<string, Type>();
    }

    public class CliService : ITransientDependency
    {
        private readonly IServiceScopeFactory serviceScopeFactory;
        private readonly AbpCliOptions options;

        public CliService(IServiceScopeFactory serviceScopeFactory, IOptions<AbpCliOptions> options)
        {
            this.serviceScopeFactory = serviceScopeFactory;
            this.options = options.Value;
        }

        /// <summary>
        /// The first argument names the command, and the rest are its target and options. With no
        /// command, "help" or an unknown name, the usage line and the command list are printed;
        /// "help command" prints that command's usage text.
        /// </summary>
        public async Task RunAsync(string[] args)
        {
            var commandLineArgs = Parse(args);
            using (var scope = serviceScopeFactory.CreateScope())
            {
                IConsoleCommand Command(Type type) => (IConsoleCommand)scope.ServiceProvider.GetRequiredService(type);
                if (commandLineArgs.Command == "help" && commandLineArgs.Target != null && options.Commands.TryGetValue(commandLineArgs.Target, out var helpType))
                {
                    Console.WriteLine(Command(helpType).GetUsageInfo());
                    return;
                }
                if (commandLineArgs.Command == null || !options.Commands.TryGetValue(commandLineArgs.Command, out var commandType))
                {
                    Console.WriteLine("Usage: abp <command> <target> [options]");
                    Console.WriteLine("Command List:");
                    foreach (var command in options.Commands)
                    {
                        Console.WriteLine($"    {command.Key,-12}{Command(command.Value).GetShortDescription()}");
                    }
                    return;
                }
                await Command(commandType).ExecuteAsync(commandLineArgs);
            }
        }

        /// <summary>
        /// "-f value" and "--folder value" put value under "f" and "folder"; an option followed by
        /// another option, or last, has no value. The first other argument is the target.
        /// </summary>
        private static CommandLineArgs Parse(string[] args)
        {
            var commandLineArgs = new CommandLineArgs { Command = args.Length > 0 ? args[0] : null };
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                {
                    var hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
                    commandLineArgs.Options[args[i].TrimStart('-')] = hasValue ? args[++i] : null;
                }
                else if (commandLineArgs.Target == null)
                {
                    commandLineArgs.Target = args[i];
                }
            }
            return commandLineArgs;
        }
    }
}

namespace Volo.Abp.Cli.Args
{
    public class CommandLineArgs
    {
        public string Command { get; set; }

        public string Target { get; set; }

        public CommandLineOptions Options { get; } = new CommandLineOptions();
    }

    public class CommandLineOptions : Dictionary<string, string>
    {
        /// <summary>
        /// The value of the first of the names that was given, else null.
        /// </summary>
        public string GetOrNull(params string[] names)
        {
            foreach (var name in names)
            {
                if (TryGetValue(name, out var value))
                {
                    return value;
                }
            }
            return null;
        }
    }
}

namespace Volo.Abp.Cli.Commands
{
    public interface IConsoleCommand
    {
        Task ExecuteAsync(CommandLineArgs commandLineArgs);

        string GetUsageInfo();

        string GetShortDescription();
    }
}
