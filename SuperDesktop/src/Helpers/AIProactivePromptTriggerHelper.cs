/*
 * Decides whether the desktop-arrange AI bubble should appear by counting visible entries on the
 * user and common desktops. GetDesktopArrangePromptMetrics merges both listings and drops hidden
 * and system entries. It counts every remaining entry as an icon and the regular files among them
 * as files. ShouldShowDesktopArrangePrompt compares those counts with two thresholds and returns
 * the metrics through its out parameter for display. I/O failures lower the counts instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 统一判断AI气泡调用条件
    /// </summary>
    public static class AIProactivePromptTriggerHelper
    {
        /// <summary>
        /// 桌面图标个数触发阈值。
        /// </summary>
        public const int DesktopArrangeIconThreshold = 30;

        /// <summary>
        /// 桌面文件数量触发阈值。
        /// </summary>
        public const int DesktopArrangeFileThreshold = 15;

        /// <summary>
        /// 判断是否应显示「桌面整理」AI气泡。
        /// 依据：真实桌面图标总数 ≥ 30，或真实文件数量 ≥ 15。
        /// </summary>
        /// <param name="metrics">用于温度计展示的桌面指标</param>
        /// <returns>满足任一条件时返回 <c>true</c>，否则返回 <c>false</c></returns>
        public static bool ShouldShowDesktopArrangePrompt(out DesktopArrangePromptMetrics metrics)
        {
            metrics = GetDesktopArrangePromptMetrics();
            // Either threshold is enough on its own. For example, 5 folders plus 15 files give an
            // IconCount of 20, which is under 30, but a FileCount of 15 meets its threshold, so
            // the bubble shows.
            return metrics.IconCount >= DesktopArrangeIconThreshold ||
                   metrics.FileCount >= DesktopArrangeFileThreshold;
        }

        /// <summary>
        /// 获取桌面整理AI气泡使用的桌面指标。
        /// iconCount：用户桌面和公共桌面的可见文件/文件夹条目总数。
        /// fileCount：可见文件条目总数。
        /// </summary>
        /// <returns>桌面指标</returns>
        public static DesktopArrangePromptMetrics GetDesktopArrangePromptMetrics()
        {
            // The case-insensitive Distinct counts an entry once if both desktop paths list the
            // same full path.
            string[] visibleEntries = EnumerateVisibleDesktopEntries(DesktopShellViewModel.UserDesktopPath)
                .Concat(EnumerateVisibleDesktopEntries(DesktopShellViewModel.CommonDesktopPath))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            return new DesktopArrangePromptMetrics
            {
                IconCount = visibleEntries.Length,
                FileCount = visibleEntries.Count(File.Exists)
            };
        }

        /// <summary>
        /// 枚举指定桌面目录下的可见文件和文件夹条目。
        /// </summary>
        /// <param name="directoryPath">桌面目录路径</param>
        /// <returns>可见条目路径集合</returns>
        private static IEnumerable<string> EnumerateVisibleDesktopEntries(string directoryPath)
        {
            try
            {
                if (!Directory.Exists(directoryPath))
                    return Enumerable.Empty<string>();

                // ToArray forces the enumeration inside the try, so access errors raised while
                // listing are caught here and not later by the caller.
                return Directory.EnumerateFileSystemEntries(directoryPath).Where(IsVisibleDesktopEntry).ToArray();
            }
            catch
            {
                // A missing directory or an access failure contributes zero entries rather than
                // aborting the whole count.
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// 判断条目是否为真实桌面图标。
        /// 排除隐藏文件与系统文件。
        /// </summary>
        /// <param name="path">条目路径</param>
        /// <returns>可见时返回 <c>true</c>，否则返回 <c>false</c></returns>
        private static bool IsVisibleDesktopEntry(string path)
        {
            try
            {
                // If the attributes cannot be read, for example when the entry was deleted after
                // listing, the entry is treated as not visible.
                FileAttributes attributes = File.GetAttributes(path);
                return !attributes.HasFlag(FileAttributes.Hidden) &&
                       !attributes.HasFlag(FileAttributes.System);
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// AI气泡桌面整理温度计使用的桌面指标。
    /// </summary>
    public sealed class DesktopArrangePromptMetrics
    {
        /// <summary>
        /// 用户桌面和公共桌面的可见文件/文件夹条目总数。
        /// </summary>
        public int IconCount { get; set; }

        /// <summary>
        /// 可见文件条目总数。
        /// </summary>
        public int FileCount { get; set; }
    }
}
