/*
 * Tests the ABP version upgrade across a folder of generated project files. Each test writes
 * .csproj files with ProgramTests.WriteProject into its own temporary folder. It then calls
 * AbpProjectHelper.UpdateAbpVersion with a new ABP version and a second version, and reads the
 * files back with LINQ to XML. The expectations cover which Microsoft packages move and to what
 * version, which target frameworks change, and where the in-process hosting model appears. They
 * also check that a Version written as a child element is updated.
 */
using Jalrinix.AbpHelper.AbpVersion;
using System.Xml.Linq;
using Xunit;

namespace Jalrinix.AbpHelper.Tests
{
    /// <summary>
    /// The helper writes to the console, which the Program.Main tests capture, so these tests run
    /// in the same collection.
    /// </summary>
    [Collection("Program.Main")]
    public class AbpProjectHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory("abphelper").FullName;

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private static string Framework(string project)
        {
            // Single throws if the project has no TargetFramework element or more than one.
            return XDocument.Load(project).Descendants("TargetFramework").Single().Value;
        }

        private static bool HostingModel(string project)
        {
            // True only if some AspNetCoreHostingModel element holds exactly "InProcess".
            return XDocument.Load(project).Descendants("AspNetCoreHostingModel").Any(node => node.Value == "InProcess");
        }

        [Fact]
        public void Version4_MovesMicrosoftPackagesTo5_AndTargetsToNet5()
        {
            var host = ProgramTests.WriteProject(Path.Combine(work, "Sample.Host.csproj"), "netcoreapp3.1", "Microsoft.Extensions.Http", "Microsoft.Data.Sqlite", "Microsoft.AspNetCore.Mvc", "Hangfire.AspNetCore", "Microsoft.AspNetCore.Http");
            var efCore = ProgramTests.WriteProject(Path.Combine(work, "Sample.EntityFrameworkCore.csproj"), "netstandard2.0", "Volo.Abp.Core");
            var other = ProgramTests.WriteProject(Path.Combine(work, "Sample.Domain.csproj"), "netstandard2.0", "Volo.Abp.Core");
            var web = ProgramTests.WriteProject(Path.Combine(work, "Sample.Web.csproj"), "netcoreapp3.1");
            var application = Path.Combine(work, "Sample.Application.csproj");
            // Written by hand because WriteProject puts Version in an attribute; this project
            // carries it as a child element, which the last assertion reads.
            File.WriteAllText(application, "<Project><ItemGroup><PackageReference Include=\"Volo.Abp.Ddd.Application\"><Version>1.0.0</Version></PackageReference></ItemGroup></Project>");

            AbpProjectHelper.UpdateAbpVersion(work, "4.4.3", "4.2.0");

            Assert.Equal("5.0.*", ProgramTests.Version(host, "Microsoft.Extensions.Http"));
            Assert.Equal("5.0.*", ProgramTests.Version(host, "Microsoft.Data.Sqlite"));
            // Only some Microsoft packages go to 5.0.*: Mvc gets 2.2.0, Hangfire gets 1.7.18 and
            // Microsoft.AspNetCore.Http keeps 1.0.0.
            Assert.Equal("2.2.0", ProgramTests.Version(host, "Microsoft.AspNetCore.Mvc"));
            Assert.Equal("1.7.18", ProgramTests.Version(host, "Hangfire.AspNetCore"));
            Assert.Equal("1.0.0", ProgramTests.Version(host, "Microsoft.AspNetCore.Http"));
            Assert.Equal("net5.0", Framework(host));
            Assert.True(HostingModel(host));
            Assert.Equal("net5.0", Framework(efCore));
            // Among these projects, the Domain one alone keeps netstandard2.0 and gets no hosting
            // model.
            Assert.Equal("netstandard2.0", Framework(other));
            Assert.False(HostingModel(other));
            Assert.Equal("net5.0", Framework(web));
            Assert.Equal("4.4.3", XDocument.Load(application).Descendants("Version").Single().Value);
        }

        [Fact]
        public void Version5_MovesMicrosoftPackagesTo6_AndTargetsToNet6()
        {
            var host = ProgramTests.WriteProject(Path.Combine(work, "Sample.Host.csproj"), "net5.0", "Microsoft.EntityFrameworkCore.Tools", "Newtonsoft.Json", "Microsoft.AspNetCore.Mvc");
            var efCore = ProgramTests.WriteProject(Path.Combine(work, "Sample.EntityFrameworkCore.csproj"), "netstandard2.1", "Volo.Abp.Core");

            AbpProjectHelper.UpdateAbpVersion(work, "5.3.0", "5.0.0");

            // From ABP 5.x, the EF Core tools package goes to 6.0.0 and Newtonsoft.Json to 13.0.1,
            // while Mvc stays at 1.0.0.
            Assert.Equal("6.0.0", ProgramTests.Version(host, "Microsoft.EntityFrameworkCore.Tools"));
            Assert.Equal("13.0.1", ProgramTests.Version(host, "Newtonsoft.Json"));
            Assert.Equal("1.0.0", ProgramTests.Version(host, "Microsoft.AspNetCore.Mvc"));
            Assert.Equal("net6.0", Framework(host));
            Assert.True(HostingModel(host));
            Assert.Equal("net6.0", Framework(efCore));
            Assert.Equal("5.3.0", ProgramTests.Version(efCore, "Volo.Abp.Core"));
        }
    }
}
