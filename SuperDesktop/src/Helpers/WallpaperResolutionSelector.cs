/*
 * Picks the smallest standard video frame size that can cover every screen, and an order of
 * fallbacks around it. GetPreferredSize walks AscendingSizes and uses GetFrameSize to test each
 * candidate against all screens. GetCandidateOrder then lists the other sizes in the order to try
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers;

internal static class WallpaperResolutionSelector
{

    /// <summary>
    /// Largest stretch allowed from frame to screen, measured on the worse of the width and height
    /// ratios.
    /// </summary>
    internal const double MaxUpscale = 1.15;

    private static readonly ResolutionSize[] AscendingSizes =
    {
        ResolutionSize._360P,
        ResolutionSize._720P,
        ResolutionSize._1080P,
        ResolutionSize._2K,
        ResolutionSize._4K,
    };

    internal static Size GetFrameSize(ResolutionSize size)
    {
        switch (size)
        {
            case ResolutionSize._360P:
                return new Size(640, 360);
            case ResolutionSize._720P:
                return new Size(1280, 720);
            case ResolutionSize._1080P:
                return new Size(1920, 1080);
            case ResolutionSize._2K:
                return new Size(2560, 1440);
            default:
                return new Size(3840, 2160);
        }
    }

    /// <summary>
    /// Example: for a 1920x1200 screen, 1080P gives max(1.0, 1.111) = 1.111, which is at most 1.15,
    /// so 1080P is chosen. A 3440x1440 screen exceeds 1.15 up to 2K (3440/2560 = 1.34) and gets 4K.
    /// No usable screens gives 1080P.
    /// </summary>
    internal static ResolutionSize GetPreferredSize(IEnumerable<Size> screens)
    {
        var list = screens?.Where(s => s.Width > 0 && s.Height > 0).ToList();
        if (list == null || list.Count == 0) return ResolutionSize._1080P;

        foreach (var candidate in AscendingSizes)
        {
            var frame = GetFrameSize(candidate);
            bool fitsAll = list.All(s =>
            {
                double scale = Math.Max((double)s.Width / frame.Width,
                    (double)s.Height / frame.Height);
                return scale <= MaxUpscale;
            });

            if (fitsAll) return candidate;
        }

        return ResolutionSize._4K;
    }

    /// <summary>
    /// Preferred size first, then larger sizes ascending, then smaller ones descending. For 1080P
    /// the order is 1080P, 2K, 4K, 720P, 360P. The comparisons follow the enum's numeric order.
    /// </summary>
    internal static IReadOnlyList<ResolutionSize> GetCandidateOrder(ResolutionSize preferred)
    {
        var list = new List<ResolutionSize> { preferred };
        list.AddRange(AscendingSizes.Where(s => s > preferred));
        list.AddRange(AscendingSizes.Where(s => s < preferred).Reverse());
        return list;
    }

}
