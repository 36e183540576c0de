/*
 * Walks a folder tree for csproj files and rewrites each one's package versions and target
 * framework in place for an ABP upgrade. UpdateAbpVersion drives the run: it collects files with
 * DeepSearch, a recursive search that skips node_modules, bin and obj, and calls
 * SetCsprojFileVersion on each file. That method gives version to ABP packages and hversion to
 * packages with the listed internal prefixes. When version starts with 4. or 5., it also moves
 * selected Microsoft packages to fixed versions and the target framework to net5.0 or net6.0. Any
 * other version changes only the ABP and internal package versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Jalrinix.AbpHelper.Extensions;

namespace Jalrinix.AbpHelper.AbpVersion
{
    public static class AbpProjectHelper
    {
        #region 升级版本
        /// <summary>
        /// 升级Abp版本
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <param name="version">abp版本</param>
        /// <param name="hversion">内部包版本</param>
        public static void UpdateAbpVersion(string rootFolder, string version, string hversion)
        {
          // A missing root returns without any message.
          if (!Directory.Exists(rootFolder))
          {
            return;
          }

          Console.WriteLine("开始检索csproj文件......");
          // The search starts at the given folder itself, so a root named bin, obj or node_modules
          // yields no files.
          var csprojFiles = DeepSearch(rootFolder, ".csproj");
          Console.WriteLine($"检索csproj文件完成,共查询到{csprojFiles.Length}个文件");

          Console.WriteLine("开始更新版本号......");
          foreach (var csproj in csprojFiles)
          {
            FileInfo file = new FileInfo(csproj);
            Console.WriteLine("开始设置文件" + file.Name);
            SetCsprojFileVersion(version, csproj, hversion);
            Console.WriteLine("文件" + file.Name + "设置完成");
          }
        }

        /// <summary>
        /// 设置升级版本
        /// </summary>
        /// <param name="version">abp版本</param>
        /// <param name="file"></param>
        /// <param name="hversion"></param>
        private static void SetCsprojFileVersion(string version, string file, string hversion)
        {
          if (!File.Exists(file))
          {
            return;
          }
          // Only the file name is kept, for the Host and EntityFrameworkCore suffix tests further
          // down.
          var filename = new FileInfo(file).Name;
          XmlDocument doc = new XmlDocument();
          doc.Load(file);
          //1. version 设置
          var nodes = doc.SelectNodes("/Project/ItemGroup/PackageReference");
          foreach (XmlNode node in nodes)
          {
            // A PackageReference written with Update instead of Include yields null here and is
            // skipped by the check below.
            string nodeValue = node.Attributes["Include"]?.Value;
            // The version is the Version attribute or else a Version child element; a reference
            // with neither, as under central package versions, is left as it is.
            XmlNode versionNode = (XmlNode)node.Attributes["Version"] ?? node["Version"];
            if (!nodeValue.IsNullOrEmpty())
            {
              // Matches the exact id Volo.Abp or a dotted prefix: Volo.Abp.Ddd.Domain matches,
              // while an id that starts with Volo.Abp but has no dot after it does not.
              if (nodeValue == "Volo.Abp" || nodeValue.StartsWith("Volo.Abp.") || nodeValue.StartsWith("Volo.Saas.") || nodeValue.StartsWith("Volo.Chat.") || nodeValue.StartsWith("Volo.Docs."))
              {
                versionNode?.InnerText = version;
              }

              if (nodeValue.StartsWith("Jalrinix.") 
                || nodeValue.StartsWith("DataPipeline.") 
                || nodeValue.StartsWith("Jalrizo.") 
                )
              {
                versionNode?.InnerText = hversion;
              }

              // This tests the ABP version argument, not the package. With -v 4.4.3, every package
              // in the file goes through this branch.
              if (version.StartsWith("4."))
              {
                    List<string> list = new List<string>
                        {
                            "Microsoft.EntityFrameworkCore.Tools",
                            "Microsoft.AspNetCore.Authentication.JwtBearer",
                            "Microsoft.AspNetCore.DataProtection.StackExchangeRedis",
                            "Microsoft.EntityFrameworkCore.Design",
                            "Microsoft.Extensions.FileProviders.Embedded",
                            "Microsoft.VisualStudio.Web.CodeGeneration.Design",
                            "Microsoft.EntityFrameworkCore.Proxies",
                            "Microsoft.EntityFrameworkCore.Sqlite",
                            "Microsoft.Data.Sqlite",
                        };

                  if ("Microsoft.AspNetCore.Mvc" == nodeValue)
                  {
                    versionNode?.InnerText = "2.2.0";
                  }

                  if ("Hangfire.AspNetCore" == nodeValue)
                  {
                    versionNode?.InnerText = "1.7.18";
                  }

                  // The list covers ids that the prefixes miss, such as
                  // Microsoft.AspNetCore.Authentication.JwtBearer or Microsoft.Data.Sqlite.
                  // Microsoft.Extensions.Logging matches by prefix alone.
                  if (list.Contains(nodeValue)
                      || nodeValue.StartsWith("Microsoft.Extensions.")
                     || nodeValue.StartsWith("Microsoft.EntityFrameworkCore."))
                  {
                    // A floating version, so restore picks the highest 5.0 patch it can find.
                    versionNode?.InnerText = "5.0.*";
                  }
                }

                // For a 5.x framework the same Microsoft list moves to 6.0.0.
                if (version.StartsWith("5."))
                {
                    List<string> list = new List<string>
                        {
                            "Microsoft.EntityFrameworkCore.Tools",
                            "Microsoft.AspNetCore.Authentication.JwtBearer",
                            "Microsoft.AspNetCore.DataProtection.StackExchangeRedis",
                            "Microsoft.EntityFrameworkCore.Design",
                            "Microsoft.Extensions.FileProviders.Embedded",
                            "Microsoft.VisualStudio.Web.CodeGeneration.Design",
                            "Microsoft.EntityFrameworkCore.Proxies",
                            "Microsoft.EntityFrameworkCore.Sqlite",
                            "Microsoft.Data.Sqlite",
                        };

                    // Pinned only for 5.x. Under 4.x, Newtonsoft.Json keeps its version.
                    if ("Newtonsoft.Json" == nodeValue)
                    {
                        versionNode?.InnerText = "13.0.1";
                    }

                    if (list.Contains(nodeValue)
                        || nodeValue.StartsWith("Microsoft.Extensions.")
                       || nodeValue.StartsWith("Microsoft.EntityFrameworkCore."))
                    {
                        versionNode?.InnerText = "6.0.0";
                    }
                }

            }
          }

          // The target framework is set once per project after the package loop, so a project
          // without package references is retargeted as well.
          if (version.StartsWith("4."))
          {
              // Only the first TargetFramework is read. A project that uses TargetFrameworks gets
              // neither change.
              XmlNode targetFramework = doc.SelectSingleNode("/Project/PropertyGroup/TargetFramework");
              if (targetFramework != null)
              {
                  // The null check keeps a second run from inserting another
                  // AspNetCoreHostingModel.
                  if (filename.EndsWith(".Host.csproj") && doc.SelectSingleNode("/Project/PropertyGroup/AspNetCoreHostingModel") == null)
                  {
                      XmlElement xmlElement = doc.CreateElement("AspNetCoreHostingModel");
                      xmlElement.InnerText = "InProcess";
                      // The element goes right after TargetFramework, in whichever PropertyGroup
                      // holds it.
                      targetFramework.ParentNode.InsertAfter(xmlElement, targetFramework);
                  }

                  // EntityFrameworkCore projects move to net5.0 whatever they targeted before,
                  // such as netstandard2.1. Other projects move only from netcoreapp3.1, so a
                  // netstandard2.0 library stays as it is.
                  if (targetFramework?.InnerText == "netcoreapp3.1" || filename.EndsWith(".EntityFrameworkCore.csproj"))
                  {
                      targetFramework.InnerText = "net5.0";
                  }
              }
          }

          // For a 5.x framework targets move from net5.0 to net6.0.
          if (version.StartsWith("5."))
          {
              XmlNode targetFramework = doc.SelectSingleNode("/Project/PropertyGroup/TargetFramework");
              if (targetFramework != null)
              {
                  if (filename.EndsWith(".Host.csproj") && doc.SelectSingleNode("/Project/PropertyGroup/AspNetCoreHostingModel") == null)
                  {
                      XmlElement xmlElement = doc.CreateElement("AspNetCoreHostingModel");
                      xmlElement.InnerText = "InProcess";
                      targetFramework.ParentNode.InsertAfter(xmlElement, targetFramework);
                  }

                  // Same rule one step on: under a 5.x run a netcoreapp3.1 project stays, since
                  // only net5.0 targets and EntityFrameworkCore files are retargeted.
                  if (targetFramework?.InnerText == "net5.0" || filename.EndsWith(".EntityFrameworkCore.csproj"))
                  {
                      targetFramework.InnerText = "net6.0";
                  }
              }
          }

          // The file is written back on every call, even when nothing matched.
          doc.Save(file);
        }

        //深度获取文件
        public static string[] DeepSearch(string root, string suffix)
        {

          // Each visited folder is printed, including ignored ones.
          Console.WriteLine("读取文件夹:" + root);
          //忽略的目录
          List<string> ignoreDirs = new List<string>() { "node_modules", "bin", "obj" };
          // 检索到的文件路径列表
          List<string> paths = new List<string>();
          if (!Directory.Exists(root))
          {
            return paths.ToArray();
          }

          // 对文件夹进行过滤
          var dirInfo = new DirectoryInfo(root);
          // Ignored names are compared with the folder's own name, exactly and case-sensitively.
          if (ignoreDirs.Contains(dirInfo.Name))
          {
            return paths.ToArray();
          }

          foreach (string d in Directory.GetFileSystemEntries(root))
          {
            // An entry that is neither a file nor a directory when checked, such as one removed in
            // the meantime, is skipped.
            if (d.IsFile())//是文件的情况
            {
              FileInfo fi = new FileInfo(d);
              // The extension comparison is exact, so .csproj matches but .CSPROJ does not.
              if (fi.Extension == suffix)
              {
                paths.Add(d);
              }
            }
            else if (d.IsDirectory())//文件夹的情况
            {
              // Results from subfolders are appended after the files found so far, in the order
              // that GetFileSystemEntries returns entries.
              paths.AddRange(DeepSearch(d, suffix));
            }
          }

          return paths.ToArray();
        }
        #endregion
    }
}
