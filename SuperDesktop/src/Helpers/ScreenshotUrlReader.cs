/*
 * Reads a JSON array of image file paths from a fixed file in a folder under the user's Documents
 * directory and returns only entries that name existing files. The parameterless public methods
 * derive that folder from SpecialFolder.Personal, while the internal overload accepts any folder
 * so the same reading logic can be reused. A missing or blank file, malformed JSON or a read error
 * yields a new empty list rather than null or an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 读取录屏 URL 列表的静态工具类
    /// </summary>
    public static class ScreenshotUrlReader
    {
        #region 常量定义
        /// <summary>
        /// 录屏文件夹名称
        /// </summary>
        private const string FolderName = "Screenshots";

        /// <summary>
        /// URL 列表文件名
        /// </summary>
        private const string FileName = "ScreenshotsUrl.json";
        #endregion

        #region 公共方法
        /// <summary>
        /// 获取录屏图片路径列表（自动推导录屏文件夹）
        /// </summary>
        /// <returns>录屏图片路径列表；文件不存在或读取失败则返回空列表</returns>
        public static List<string> GetScreenshotImagePaths()
        {
            // 获取“文档”目录
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // On Windows SpecialFolder.Personal is the Documents folder; an empty result means it
            // could not be resolved.
            if (string.IsNullOrWhiteSpace(documentsPath))
            {
                return new List<string>();
            }

            // 拼接录屏文件夹路径
            string screenshotFolderPath = Path.Combine(documentsPath, FolderName);
            // Delegates to the internal overload, which handles every check from here on.
            return GetScreenshotImagePaths(screenshotFolderPath);
        }

        /// <summary>
        /// 检查分享链接配置文件是否存在
        /// </summary>
        /// <returns>存在返回 true，不存在返回 false</returns>
        public static bool ScreenshotUrlsExist()
        {
            // 获取“文档”目录
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.IsNullOrWhiteSpace(documentsPath))
            {
                return false;
            }

            // 拼接录屏文件夹路径与 JSON 文件路径
            string screenshotFolderPath = Path.Combine(documentsPath, FolderName);
            // Checks existence only, so this can return true while GetScreenshotImagePaths still
            // returns an empty list for blank or invalid content.
            string jsonFilePath = Path.Combine(screenshotFolderPath, FileName);

            // 检查文件是否存在
            return File.Exists(jsonFilePath);
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 获取录屏图片路径列表（内部可复用方法）
        /// </summary>
        /// <param name="folderPath">录屏文件夹路径</param>
        /// <returns>录屏图片路径列表；文件不存在或读取失败则返回空列表</returns>
        internal static List<string> GetScreenshotImagePaths(string folderPath)
        {
            // 校验文件夹路径
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return new List<string>();
            }

            // 拼接 JSON 文件完整路径
            string jsonFilePath = Path.Combine(folderPath, FileName);
            // 校验文件是否存在
            if (!File.Exists(jsonFilePath))
            {
                return new List<string>();
            }

            // The try covers reading, deserializing and the per-path File.Exists checks; a JSON
            // null literal deserializes to null, hence the fallback to an empty list, and relative
            // paths in the array are checked against the current directory.
            try
            {
                // 读取 JSON 文件内容
                string jsonContent = File.ReadAllText(jsonFilePath, Encoding.UTF8);
                // An empty or whitespace-only file is treated as no paths rather than passed to
                // the deserializer.
                if (string.IsNullOrWhiteSpace(jsonContent))
                {
                    return new List<string>();
                }

                // 反序列化 JSON
                List<string> screenshotPaths = JsonConvert.DeserializeObject<List<string>>(jsonContent) ?? new List<string>();
                // 避免空串与不存在文件进入下一步
                return screenshotPaths
                    .Where(path => !string.IsNullOrWhiteSpace(path))
                    .Where(File.Exists)
                    .ToList();
            }
            catch (Exception)
            {
                // Any read or parse failure is reported the same way as a missing file: an empty
                // list.
                return new List<string>();
            }
        }
        #endregion
    }
}
