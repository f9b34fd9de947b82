/*
 * The online version list (Version.json): the version released on each channel, and the release
 * notes of each version. UpdateChecker compares the running build with them.
 */
using System;
using System.Collections.Generic;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 在线版本信息
    /// </summary>
    public class VersionDataBase
    {
        public List<ChannelVersion> Versions { get; set; } = new List<ChannelVersion>();

        public List<VersionInfo> Infos { get; set; } = new List<VersionInfo>();
    }

    /// <summary>
    /// One version's release notes.
    /// </summary>
    public class VersionInfo
    {
        public Version Version { get; set; }

        public string Info { get; set; }
    }
}
