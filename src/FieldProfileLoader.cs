/*
 * Builds profile file paths from the application base directory; the static constructor creates
 * that directory before any member is used.
 */
using System;
using System.IO;

namespace CallaRio
{
    /// <summary>
    /// 通用配置文件路径工具
    /// </summary>
    public static class FieldProfileLoader
    {
        /// <summary>
        /// 标准配置文件目录
        /// </summary>
        public static string DirectoryPath { get; } = AppContext.BaseDirectory;

        /// <summary>
        /// 初始化
        /// </summary>
        static FieldProfileLoader()
        {
            var dir = AppContext.BaseDirectory;
            // Does nothing if the directory already exists.
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// 获取完整路径
        /// </summary>
        public static string ResolveProfilePath(string fileName)
        {
            // If fileName is an absolute path, Path.Combine returns it unchanged and DirectoryPath
            // is ignored.
            return Path.Combine(DirectoryPath, fileName);
        }
    }
}
