/*
 * Copies an external solution folder into a sibling folder under the tool's own modules directory,
 * then rewires the copied projects to build against local sources. MergeAbpProject works out the
 * destination and calls CopyDirectory to mirror the tree, leaving out bin, obj and dot-prefixed
 * folders. It then uses AbpProjectHelper.DeepSearch to find the copied csproj files and passes
 * each one to SetCsprojFileReference. That method swaps the package references listed in
 * Internalservices for relative project references, and turns documentation paths on the C: or D:
 * drive into XML comments. Outcomes are reported through console messages, not through a return
 * value.
 */
using Jalrinix.AbpHelper.AbpVersion;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Volo.Abp;
using Volo.Abp.IO;

namespace Jalrinix.AbpHelper.AbpMerge
{
  public static class AbpProjMergeHelper
  {
    /// <summary>
    /// Subfolder names that CopyDirectory skips, compared exactly and case-sensitively. Folders
    /// whose names begin with a dot are skipped by a separate test.
    /// </summary>
    private static string[] IgnoreDirs = new[]
    {
      "bin",
      "obj"
    };

    #region 合并Abp到内部
    /// <summary>
    /// Destination is the text before the last "modules" in the tool's own base folder plus
    /// "modules", the platform's separator and targetFolder. For example, a base of
    /// D:\work\modules\tools\ with target "sample" gives D:\work\modules\sample. With no "modules"
    /// in that path, the result is the relative "modules\sample" ("modules/sample" on Linux).
    /// </summary>
    public static void MergeAbpProject(string sourcePath, string targetFolder)
    {
      //0. 获取执行路径，得到目标地址，并做相应的处理
      var appBaseDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
      //得到module目录
      Regex modulePath = new Regex(@"(?<module>.*)modules.*");
      // The match is on the text modules, not on a whole folder name. A base of
      // D:\submodules\tool\ gives the group D:\sub, so the destination becomes
      // D:\submodules\sample.
      var destinationPath = modulePath.Match(appBaseDirectory).Groups["module"].Value + "modules" + Path.DirectorySeparatorChar + targetFolder;
      
      // The source is checked after the destination is computed but before anything is created, so
      // a missing source leaves the disk untouched.
      if (Directory.Exists(sourcePath) == false)
      {
        Console.WriteLine("源路径不存在！");
        return;
      }

      //1.把外部的service复制到内部module目录
      if (CopyDirectory(sourcePath, destinationPath) == false)
      {
        // A false result can follow a partial copy: files and folders already written stay in the
        // destination.
        Console.WriteLine("复制服务失败！");
        return;
      }

      Console.WriteLine("开始检索外包的csproj文件......");
      // The search runs over the destination, so only the copied projects are edited and the
      // source tree is left as it was. DeepSearch also skips node_modules, bin and obj.
      var csprojFiles = AbpProjectHelper.DeepSearch(destinationPath, ".csproj");
      Console.WriteLine($"检索外包csproj文件完成,共查询到{csprojFiles.Length}个文件");

      Console.WriteLine("开始替换nuget包依赖为本地项目依赖......");
      foreach (var csproj in csprojFiles)
      {
        FileInfo file = new FileInfo(csproj);
        Console.WriteLine("开始设置文件" + file.Name);
        // Each project is rewritten in place. An exception while loading or saving one csproj
        // leaves the stop here, with earlier files already changed.
        SetCsprojFileReference(csproj);
        Console.WriteLine("文件" + file.Name + "设置完成");
      }
    }

    #endregion
    #region 拷贝文件夹
    /// <summary>
    /// 拷贝文件夹
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="destinationPath"></param>
    /// <param name="overwriteExisting"></param>
    /// <returns></returns>
    private static bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteExisting = true)
    {
      // Stays false when the source folder does not exist, which the caller reports as a failed
      // copy.
      bool ret = false;
      try
      {
        // Both paths end with the platform's separator.
        sourcePath = sourcePath.EnsureEndsWith(Path.DirectorySeparatorChar);
        destinationPath = destinationPath.EnsureEndsWith(Path.DirectorySeparatorChar);

        if (Directory.Exists(sourcePath))
        {
          // An existing destination is merged into, not cleared, so files that are in the
          // destination but not in the source remain.
          DirectoryHelper.CreateIfNotExists(destinationPath);

          //拷贝文件
          foreach (string filePath in Directory.GetFiles(sourcePath))
          {
            FileInfo file = new FileInfo(filePath);
            // A file that fails to copy is reported and skipped. It does not make the method
            // return false.
            try
            {
              System.IO.File.Copy(filePath, Path.Combine(destinationPath, file.Name), overwriteExisting);
            }
            catch (Exception ex)
            {
              Console.WriteLine("文件" + file.FullName + " Copy 的时候出错了！");
              Console.WriteLine(ex.Message);
            }
          }

          //拷贝文件夹
          foreach (string dirPath in Directory.GetDirectories(sourcePath))
          {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            // The dot test excludes folders such as .git or .vs, and IgnoreDirs excludes bin and
            // obj, so build output is never copied.
            if (!dir.Name.StartsWith(".") && !IgnoreDirs.Contains(dir.Name) )
            {
              // Recurses with the same overwrite flag. The first subfolder that fails stops the
              // walk, so its later siblings are not copied.
              if (CopyDirectory(dirPath, Path.Combine(destinationPath, dir.Name), overwriteExisting) == false)
              {
                    return false;
              }
            }
          }

          // Reached only when every subfolder copy returned true.
          ret = true;
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        // After printing the message, execution waits for a line of console input before returning
        // false, which pauses the run.
        Console.ReadLine();
        ret = false;
      }

      return ret;
    }

    #endregion
    #region 对csprof文件进行设置，确保文件的引用一致性
    /// <summary>
    /// 对csprof文件进行设置，确保文件的引用一致性
    /// </summary>
    /// <param name="csprojFile"></param>
    private static void SetCsprojFileReference(string csprojFile)
    {
      // A missing csproj is skipped without a message.
      if (!File.Exists(csprojFile))
      {
        return;
      }

      //0. 方便计算引用路径
      //获取文件的路径 
      Regex filePath = new Regex(@".*modules(?<numpath>.*)csproj");
      // Takes the part between the last "modules" and "csproj". For
      // ...\modules\sample\src\Sample.Api\Sample.Api.csproj this gives
      // "\sample\src\Sample.Api\Sample.Api.", with 4 separators, so samecnt is 3.
      string numpath = filePath.Match(csprojFile).Groups["numpath"].Value ?? "";

      //计算同级
      Regex regex = new Regex(Regex.Escape(Path.DirectorySeparatorChar.ToString()), RegexOptions.Compiled);
      // One ..\ is needed for each folder between the csproj's folder and modules, which is the
      // separator count minus the leading one. Three levels turn Data-pipeline\src\X\X.csproj into
      // ..\..\..\Data-pipeline\src\X\X.csproj. With no modules in the path, numpath is empty and
      // samecnt is -1, so no prefix is added.
      var samecnt = regex.Matches(numpath).Count - 1;

      //1.获取配置
      Internalservices ins = new Internalservices();

      //2.获取文件
      XmlDocument doc = new XmlDocument();
      doc.Load(csprojFile);

      // ToList copies the matches first, so nodes can be removed inside the loop without
      // disturbing the iteration.
      var nodes = doc.SelectNodes("/Project/ItemGroup/PackageReference").Cast<XmlNode>().ToList();
      foreach (XmlNode node in nodes)
      {
        // The lookup uses the exact package id and is case-sensitive, because the dictionary uses
        // the default string comparer.
        string nodeValue = node.Attributes["Include"].Value;
        if (ins.internalmodules.ContainsKey(nodeValue))
        {
          var toInsertPath = ins.internalmodules[nodeValue] ?? "";
          for (int i = 0; i < samecnt; i++)
          {
            toInsertPath = @"..\" + toInsertPath;
          }

          XmlElement xmlElement = doc.CreateElement("ProjectReference");
          xmlElement.SetAttribute("Include", toInsertPath ?? "");
          // The new ProjectReference goes into the first ItemGroup of the file, which need not be
          // the group that held the package reference.
          doc.SelectSingleNode("/Project/ItemGroup").AppendChild(xmlElement);

          // The package reference is removed only after its replacement is added, so each mapped
          // package ends up listed once, as a project reference.
          node.ParentNode.RemoveChild(node);
        }

      }

      //3. 删除设置的绝对地址
      var filesNodes = doc.SelectNodes("/Project/PropertyGroup/DocumentationFile");
      // Only paths containing C:\ or D:\ are changed. Relative paths and other drive letters stay
      // as they are.
      foreach (XmlNode node in filesNodes)
      {
        if (node.InnerText.Contains(@"D:\") || node.InnerText.Contains(@"C:\"))
        {
          // The old element survives as an XML comment at the end of its PropertyGroup, so the
          // path stays readable but no longer takes part in builds.
          XmlComment xmlComment = doc.CreateComment("<DocumentationFile>" + node.InnerText + "</DocumentationFile>");
          node.ParentNode.AppendChild(xmlComment);
          node.ParentNode.RemoveChild(node);
        }
      }

      // The csproj is saved over itself even when no node changed.
      doc.Save(csprojFile);
    }
    #endregion
  }

  #region 依赖内部库
  /// <summary>
  /// Maps package ids to project files relative to the modules folder. Keys must match
  /// PackageReference Include values exactly. SetCsprojFileReference builds a fresh instance for
  /// each csproj and places its computed ..\ prefixes before these values.
  /// </summary>
  public class Internalservices
  {
    //modules 之前的目录与项目上下级关系保持一致即可
    public Dictionary<String, String> internalmodules = new()
    {
        {
            "DataPipeline.Application",
            @"Data-pipeline\src\DataPipeline.Application\DataPipeline.Application.csproj"
        },
        {
            "DataPipeline.Application.Contracts",
            @"Data-pipeline\src\DataPipeline.Application.Contracts\DataPipeline.Application.Contracts.csproj"
        },
        {
            "DataPipeline.DataSeeding",
            @"Data-pipeline\src\DataPipeline.DataSeeding\DataPipeline.DataSeeding.csproj"
        },
        {
            "DataPipeline.EventBus",
            @"Data-pipeline\src\DataPipeline.EventBus\DataPipeline.EventBus.csproj"
        },
        {
            "DataPipeline.EventBus.Contracts",
            @"Data-pipeline\src\DataPipeline.EventBus.Contracts\DataPipeline.EventBus.Contracts.csproj"
        },
        {
            "DataPipeline.HttpApi",
            @"Data-pipeline\src\DataPipeline.HttpApi\DataPipeline.HttpApi.csproj"
        },
        {
            "DataPipeline.HttpApi.Client",
            @"Data-pipeline\src\DataPipeline.HttpApi.Client\DataPipeline.HttpApi.Client.csproj"
        },
        {
            "Jalrinix.AbpExtensions",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions\Jalrinix.AbpExtensions.csproj"
        },
        {
            "Jalrinix.AbpExtensions.AspNetCore",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.AspNetCore\Jalrinix.AbpExtensions.AspNetCore.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Caching",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Caching\Jalrinix.AbpExtensions.Caching.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Caching.AutoMapper",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Caching.AutoMapper\Jalrinix.AbpExtensions.Caching.AutoMapper.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Coding",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Coding\Jalrinix.AbpExtensions.Coding.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Core",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Core\Jalrinix.AbpExtensions.Core.csproj"
        },
        {
            "Jalrinix.AbpExtensions.DomainManager",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.DomainManager\Jalrinix.AbpExtensions.DomainManager.csproj"
        },
        {
            "Jalrinix.AbpExtensions.EntityFrameworkCore",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.EntityFrameworkCore\Jalrinix.AbpExtensions.EntityFrameworkCore.csproj"
        },
        {
            "Jalrinix.AbpExtensions.HanfireRedis",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.HanfireRedis\Jalrinix.AbpExtensions.HanfireRedis.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Http",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Http\Jalrinix.AbpExtensions.Http.csproj"
        },
        {
            "Jalrinix.AbpExtensions.IdentityModel",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.IdentityModel\Jalrinix.AbpExtensions.IdentityModel.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Mvc",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Mvc\Jalrinix.AbpExtensions.Mvc.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Notifications.Contracts",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Notifications.Contracts\Jalrinix.AbpExtensions.Notifications.Contracts.csproj"
        },
        {
            "Jalrinix.AbpExtensions.NRules",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.NRules\Jalrinix.AbpExtensions.NRules.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Permissions",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Permissions\Jalrinix.AbpExtensions.Permissions.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Permissions.Application",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Permissions.Application\Jalrinix.AbpExtensions.Permissions.Application.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Realtime",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Realtime\Jalrinix.AbpExtensions.Realtime.csproj"
        },
        {
            "Jalrinix.AbpExtensions.SignalR",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.SignalR\Jalrinix.AbpExtensions.SignalR.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Sms",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Sms\Jalrinix.AbpExtensions.Sms.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Swashbuckle",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Swashbuckle\Jalrinix.AbpExtensions.Swashbuckle.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Users",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Users\Jalrinix.AbpExtensions.Users.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Users.Application",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Users.Application\Jalrinix.AbpExtensions.Users.Application.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Users.Application.Contracts",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Users.Application.Contracts\Jalrinix.AbpExtensions.Users.Application.Contracts.csproj"
        },
        {
            "Jalrinix.AbpExtensions.Users.EntityFrameworkCore",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.Users.EntityFrameworkCore\Jalrinix.AbpExtensions.Users.EntityFrameworkCore.csproj"
        },
        {
            "Jalrinix.AbpExtensions.XxlJob",
            @"DotnetCoreExtensions\src\Jalrinix.AbpExtensions.XxlJob\Jalrinix.AbpExtensions.XxlJob.csproj"
        },
        {
            "Jalrinix.Extensions.Configuration",
            @"DotnetCoreExtensions\src\Jalrinix.Extensions.Configuration\Jalrinix.Extensions.Configuration.csproj"
        },
        {
            "Jalrinix.Mqtt",
            @"DotnetCoreExtensions\src\Jalrinix.Mqtt\Jalrinix.Mqtt.csproj"
        },
        {
            "Jalrinix.Utility",
            @"DotnetCoreExtensions\src\Jalrinix.Utility\Jalrinix.Utility.csproj"
        },
        {
            "Jalrinix.Common.HttpApi.Client",
            @"Jalrinix.Common\src\Jalrinix.Common.HttpApi.Client\Jalrinix.Common.HttpApi.Client.csproj"
        },
        {
            "Jalrinix.Common.Application.Contracts",
            @"Jalrinix.Common\src\Jalrinix.Common.Application.Contracts\Jalrinix.Common.Application.Contracts.csproj"
        }
    };
  }
  #endregion
}
