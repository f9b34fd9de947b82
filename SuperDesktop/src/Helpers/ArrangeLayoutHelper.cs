/*
 * Restores saved window rectangles onto the current monitors. Restore rescales each saved rect by
 * the DPI ratio, then moves any rect not fully inside a working area into the nearest one. Fit
 * clamps it inside that area, and FindAvailable looks for a spot that does not overlap the
 * occupied list. That list grows as rects are placed, so earlier placements constrain later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SuperDesktop.Helpers
{
    internal static class ArrangeLayoutHelper
    {
        /// <summary>
        /// Returns one rect per input, in the same order. minimumWidth must be positive and finite;
        /// a DPI scale that is not gives a ratio of 1.
        /// </summary>
        internal static Rect[] Restore(IReadOnlyList<Rect> layouts, IReadOnlyList<Rect> workingAreas, double savedDpiScale, double currentDpiScale, double minimumWidth = 340)
        {
            if (layouts == null) throw new ArgumentNullException(nameof(layouts));
            if (workingAreas == null) throw new ArgumentNullException(nameof(workingAreas));
            if (!IsPositiveFinite(minimumWidth)) throw new ArgumentOutOfRangeException(nameof(minimumWidth));

            var areas = workingAreas.Where(IsValid).ToArray();
            // With no usable working area there is nothing to clamp to, so a copy of the input
            // comes back untouched.
            if (areas.Length == 0) return layouts.ToArray();

            // Example: saved 1.5 and current 1.0 give ratio 1.5, so (100, 50, 200, 300) becomes
            // (150, 75, 340, 450), with the width raised to minimumWidth.
            var ratio = IsPositiveFinite(savedDpiScale) && IsPositiveFinite(currentDpiScale) ? savedDpiScale / currentDpiScale : 1;
            // An invalid rect (empty, NaN, infinite or non-positive size) is replaced by a
            // minimumWidth by 330 rect at the first area's top-left corner.
            var result = layouts.Select(rect => IsValid(rect)
                ? new Rect(rect.X * ratio, rect.Y * ratio, Math.Max(minimumWidth, rect.Width * ratio), rect.Height * ratio)
                : new Rect(areas[0].Left, areas[0].Top, minimumWidth, 330)).ToArray();
            // Rects already fully inside some area keep their place and seed the occupied list.
            var occupied = result.Where(rect => areas.Any(area => area.Contains(rect))).ToList();
            // index counts only relocated rects and staggers the fallback offset in FindAvailable.
            var index = 0;
            for (var i = 0; i < result.Length; i++)
            {
                if (areas.Any(area => area.Contains(result[i]))) continue;
                // Picks the area closest to the rect's center; ties go to the earliest area
                // because OrderBy is stable.
                var area = areas.OrderBy(candidate => DistanceSquared(result[i], candidate)).First();
                result[i] = FindAvailable(Fit(result[i], area), area, occupied, index++);
                // Adding the placed rect here makes later relocations avoid it.
                occupied.Add(result[i]);
            }
            return result;
        }

        private static Rect FindAvailable(Rect preferred, Rect area, List<Rect> occupied, int index)
        {
            if (occupied.All(rect => !Overlaps(preferred, rect))) return preferred;
            // Candidates are the preferred position, the area edges, and spots 8 units beside each
            // occupied rect; the free one nearest the preferred top-left by Manhattan distance
            // wins.
            double[] xs = [preferred.Left, area.Left, area.Right - preferred.Width, ..occupied.SelectMany(rect => new[] { rect.Right + 8, rect.Left - preferred.Width - 8 })];
            double[] ys = [preferred.Top, area.Top, area.Bottom - preferred.Height, ..occupied.SelectMany(rect => new[] { rect.Bottom + 8, rect.Top - preferred.Height - 8 })];
            xs = xs.Distinct().Where(x => x >= area.Left && x + preferred.Width <= area.Right).ToArray();
            ys = ys.Distinct().Where(y => y >= area.Top && y + preferred.Height <= area.Bottom).ToArray();
            var candidate = xs.SelectMany(x => ys, (x, y) => (x, y)).OrderBy(a => Math.Abs(a.x - preferred.Left) + Math.Abs(a.y - preferred.Top))
                .Select(a => new Rect(a.x, a.y, preferred.Width, preferred.Height)).FirstOrDefault(rect => occupied.All(item => !Overlaps(rect, item)));
            // FirstOrDefault yields default(Rect), zero-size at the origin, when every candidate
            // overlaps; a found candidate has the preferred size instead.
            if (candidate != default(Rect)) return candidate;
            // Last resort ignores overlaps and steps diagonally by 28 per relocation, wrapped by
            // the free span. Example: index 0, an area 1000 wide and width 340 give 28 mod 661 =
            // 28.
            var offset = (index + 1) * 28d;
            return Fit(new Rect(area.Left + offset % Math.Max(28, area.Width - preferred.Width + 1), area.Top + offset % Math.Max(28, area.Height - preferred.Height + 1), preferred.Width, preferred.Height), area);
        }

        private static Rect Fit(Rect rect, Rect area)
        {
            // Shrinks the rect to at most the area's size, then slides it inside; a rect that
            // already fits keeps its position.
            var width = Math.Min(rect.Width, area.Width);
            var height = Math.Min(rect.Height, area.Height);
            return new Rect(Math.Max(area.Left, Math.Min(rect.Left, area.Right - width)), Math.Max(area.Top, Math.Min(rect.Top, area.Bottom - height)), width, height);
        }

        private static double DistanceSquared(Rect rect, Rect area)
        {
            // Distance from the rect's center to the nearest point of the area, zero when the
            // center lies inside. Example: center x -50 with an area spanning 0..1920 gives dx 50.
            var x = rect.Left + rect.Width / 2;
            var y = rect.Top + rect.Height / 2;
            var dx = Math.Max(area.Left - x, Math.Max(0, x - area.Right));
            var dy = Math.Max(area.Top - y, Math.Max(0, y - area.Bottom));
            return dx * dx + dy * dy;
        }

        private static bool Overlaps(Rect first, Rect second)
        {
            // Strict comparisons, so rects that only share an edge do not overlap.
            return first.Left < second.Right && first.Right > second.Left && first.Top < second.Bottom && first.Bottom > second.Top;
        }

        private static bool IsValid(Rect rect)
        {
            return !rect.IsEmpty && !double.IsNaN(rect.X) && !double.IsInfinity(rect.X) && !double.IsNaN(rect.Y) && !double.IsInfinity(rect.Y) && IsPositiveFinite(rect.Width) && IsPositiveFinite(rect.Height);
        }

        private static bool IsPositiveFinite(double value)
        {
            return value > 0 && !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
