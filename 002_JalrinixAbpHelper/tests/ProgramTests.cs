/*
 * Drives Program.Main end to end with argument arrays as the command line would pass them. Each
 * test gets a fresh temporary folder that is also the current directory, so the Logs folder and
 * the modules folder created by merge land inside it. Run swaps Console.Out for a StringWriter to
 * capture what the program prints and requires exit code 0. WriteProject and Version are shared
 * with the helper tests to write and read minimal .csproj files.
 */
using System.Xml.Linq;
using Xunit;

namespace Jalrinix.AbpHelper.Tests
{
    /// <summary>
    /// Runs the program as it starts, from a temporary current folder. Program.Main sets Serilog's
    /// static logger, so these tests share one collection and never run in parallel.
    /// </summary>
    [Collection("Program.Main")]
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Captured in the field initializer, which runs before the constructor changes the current
        /// directory.
        /// </summary>
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        private readonly string work = Directory.CreateTempSubdirectory("abphelper").FullName;

        public ProgramTests()
        {
            Directory.SetCurrentDirectory(work);
        }

        public void Dispose()
        {
            // The previous directory is restored before the delete, because deleting the process's
            // current directory can fail on Windows.
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(work, true);
        }

        internal static string WriteProject(string path, string targetFramework, params string[] packages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Every package starts at 1.0.0, so any other version after a run shows the package
            // was updated.
            var references = string.Concat(packages.Select(package => $"<PackageReference Include=\"{package}\" Version=\"1.0.0\" />"));
            File.WriteAllText(path, $"<Project><PropertyGroup><TargetFramework>{targetFramework}</TargetFramework></PropertyGroup><ItemGroup>{references}</ItemGroup></Project>");
            return path;
        }

        internal static string Version(string project, string package)
        {
            // Single throws if the package is missing or listed twice, and .Value throws if it has
            // no Version attribute.
            return XDocument.Load(project).Descendants("PackageReference").Single(node => (string)node.Attribute("Include") == package).Attribute("Version").Value;
        }

        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Blocking on the task keeps Run synchronous; Console.Out is restored in finally
                // even when Main throws or the exit code is wrong.
                Assert.Equal(0, Program.Main(args).GetAwaiter().GetResult());
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private string Log()
        {
            // Expects exactly one file under Logs in the work folder; Single throws otherwise.
            return File.ReadAllText(Directory.GetFiles(Path.Combine(work, "Logs")).Single());
        }

        [Fact]
        public void Update_RaisesVersionsInEveryProjectOutsideBin()
        {
            var project = WriteProject(Path.Combine(work, "svc", "src", "Sample.Api", "Sample.Api.csproj"), "net8.0", "Volo.Abp.Core", "Volo.AbpX", "Jalrinix.Utility", "Serilog");
            // Sits under a bin folder, so the update is expected to leave it alone.
            var built = WriteProject(Path.Combine(work, "svc", "bin", "Old.csproj"), "net8.0", "Volo.Abp.Core");

            Run("update", "-f", Path.Combine(work, "svc"), "-v", "4.4.3", "-hv", "4.2.0");

            Assert.Equal("4.4.3", Version(project, "Volo.Abp.Core"));
            // Volo.AbpX keeps 1.0.0 even though its name starts with Volo.Abp; the utility package
            // takes the -hv version 4.2.0 and Serilog is untouched.
            Assert.Equal("1.0.0", Version(project, "Volo.AbpX"));
            Assert.Equal("4.2.0", Version(project, "Jalrinix.Utility"));
            Assert.Equal("1.0.0", Version(project, "Serilog"));
            Assert.Equal("1.0.0", Version(built, "Volo.Abp.Core"));
            Assert.Contains("Starting console host.", Log());
        }

        [Fact]
        public void Update_WithAnOptionMissing_TouchesNothing()
        {
            var project = WriteProject(Path.Combine(work, "svc", "A.csproj"), "net8.0", "Volo.Abp.Core");
            var before = File.ReadAllText(project);

            // -hv is left out, so the file stays byte for byte the same and the output names no
            // project file.
            var output = Run("update", "-f", Path.Combine(work, "svc"), "-v", "4.4.3");

            Assert.Equal(before, File.ReadAllText(project));
            Assert.DoesNotContain("csproj", output);
        }

        [Fact]
        public async Task Update_OverAProjectThatIsNotXml_LogsAndReturnsOne()
        {
            Directory.CreateDirectory(Path.Combine(work, "svc"));
            // "<Project" is not well-formed XML. This test awaits Main directly, because Run would
            // assert an exit code of 0.
            File.WriteAllText(Path.Combine(work, "svc", "Broken.csproj"), "<Project");

            Assert.Equal(1, await Program.Main(new[] { "update", "-f", Path.Combine(work, "svc"), "-v", "4.4.3", "-hv", "4.2.0" }));
            Assert.Contains("Host terminated unexpectedly!", Log());
        }

        [Fact]
        public void Merge_CopiesTheServiceAndTurnsInHousePackagesIntoProjectReferences()
        {
            var source = WriteProject(Path.Combine(work, "svc", "src", "Sample.Api", "Sample.Api.csproj"), "net8.0", "Jalrinix.Utility", "Serilog");
            // Adds an absolute DocumentationFile path; the copy must drop the element but keep its
            // text inside an XML comment.
            File.WriteAllText(source, File.ReadAllText(source).Replace("</TargetFramework>", @"</TargetFramework><DocumentationFile>D:\docs\Sample.Api.xml</DocumentationFile>"));
            Directory.CreateDirectory(Path.Combine(work, "svc", "bin"));
            Directory.CreateDirectory(Path.Combine(work, "svc", ".git"));

            Run("merge", "-s", Path.Combine(work, "svc"), "-t", "sample");

            var copy = XDocument.Load(Path.Combine(work, "modules", "sample", "src", "Sample.Api", "Sample.Api.csproj"));
            // From the copy's folder work/modules/sample/src/Sample.Api, three ".." steps reach
            // work/modules, so the reference points to work/modules/DotnetCoreExtensions/src.
            Assert.Equal(@"..\..\..\DotnetCoreExtensions\src\Jalrinix.Utility\Jalrinix.Utility.csproj", copy.Descendants("ProjectReference").Single().Attribute("Include").Value);
            Assert.Equal("Serilog", copy.Descendants("PackageReference").Single().Attribute("Include").Value);
            Assert.Empty(copy.Descendants("DocumentationFile"));
            Assert.Contains(@"<DocumentationFile>D:\docs\Sample.Api.xml</DocumentationFile>", copy.DescendantNodes().OfType<XComment>().Single().Value);
            // The bin and .git folders of the source are not copied.
            Assert.False(Directory.Exists(Path.Combine(work, "modules", "sample", "bin")));
            Assert.False(Directory.Exists(Path.Combine(work, "modules", "sample", ".git")));
            // The source project keeps its package reference.
            Assert.Equal("1.0.0", Version(source, "Jalrinix.Utility"));
        }

        [Fact]
        public void Merge_FromAMissingSource_CreatesNothing()
        {
            // The printed text must contain this message when the source folder does not exist,
            // and no modules folder may appear.
            Assert.Contains("源路径不存在！", Run("merge", "-s", Path.Combine(work, "missing"), "-t", "sample"));
            Assert.False(Directory.Exists(Path.Combine(work, "modules")));
        }

        [Fact]
        public void CommandList_IsPrintedForNoOrAnUnknownCommand_AndHelpPrintsUsage()
        {
            // With no arguments the command is null, and "updat" matches no command, so both print
            // the command list.
            foreach (var output in new[] { Run(), Run("updat") })
            {
                Assert.Contains("update      abp 版本升级", output);
                Assert.Contains("merge       Abp外部项目合并到内部", output);
            }

            // "help update" prints only that command's usage, so the merge entry must not appear.
            var help = Run("help", "update");
            Assert.Contains("abp <command> <target> [options]", help);
            Assert.DoesNotContain("merge", help);
        }
    }
}
