/*
 * Data object for one desktop grid cell: a name and a common flag, both set by the constructor and
 * mutable afterwards.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 单个格子对象
    /// </summary>
    public sealed class DesktopItem
    {
        public String Name { get; set; }

        public Boolean Common { get; set; }

        public DesktopItem(String name, Boolean common)
        {
            this.Name = name;
            Common = common;
        }
    }
}
