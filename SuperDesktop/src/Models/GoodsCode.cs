/*
 * Holds per-platform purchase settings: a publishing platform, lists of custom IDs and random
 * coupons, several string fields and a flag, with no logic.
 */
using Netpower.Models.App;
using System.Collections.Generic;

namespace SuperDesktop.Models
{
    public class GoodsCode
    {
        public PublishPlatform Platform { get; set; }

        public IEnumerable<string> CustomIds { get; set; }

        public string Preferential { get; set; }

        public bool IsYSGPack { get; set; } = false;

        public string Retain { get; set; }

        public string AppRetain { get; set; }

        public IEnumerable<string> RandomCoupons { get; set; }
    }
}
