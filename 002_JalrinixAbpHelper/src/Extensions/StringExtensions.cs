using System.IO;

namespace Jalrinix.AbpHelper.Extensions
{
    /// <summary>
    /// Thin wrappers so a path can be tested as file or folder inline; both return false for a path
    /// that does not exist.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 判断一个路径是否是文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFile(this string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 判断一个路径是否是文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsDirectory(this string path)
        {
            return Directory.Exists(path);
        }
    }
}
