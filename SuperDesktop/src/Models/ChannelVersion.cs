/*
 * Pairs a publishing platform with a version number; plain data with no behaviour.
 */
using Netpower.Models.App;
using System;

namespace SuperDesktop.Models
{
    public sealed class ChannelVersion
    {
        public PublishPlatform Channel { get; set; }

        public Version Version { get; set; }
    }
}
