/*
 * Places desktop icons on one grid of cells per monitor and converts between cell positions
 * (monitor id, column, row) and screen points. The layout builds the grids once, with the primary
 * monitor first and then the rest by id. Cell size comes from the icon size and font size, and
 * each monitor's width and height set the number of columns and rows. GetPoint turns a position
 * into a point, and AtPoint and Grid.Nearest snap a point back to a cell. Resolve picks the free
 * cell nearest a wanted one and tries the target monitor before the others. Migrate turns an older
 * flat index into a position, either on the first grid or by decoding a negative index into a
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Mutable, so Copy gives callers a separate instance they can change without touching the
    /// original.
    /// </summary>
    public sealed class DesktopIconPosition
    {
        public string MonitorId { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public DesktopIconPosition Copy() => new DesktopIconPosition
        {
            MonitorId = MonitorId,
            Column = Column,
            Row = Row
        };
    }

    /// <summary>
    /// The constructor rejects a blank id and any area that is empty, has no positive width or
    /// height, or has a NaN or infinite coordinate or size. The grid arithmetic divides by and
    /// subtracts from these values.
    /// </summary>
    internal sealed class DesktopMonitor
    {
        internal string Id { get; }
        internal Rect Area { get; }
        internal bool Primary { get; }
        internal DesktopMonitor(string id, Rect area, bool primary)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Monitor id is required.", nameof(id));
            if (area.IsEmpty || area.Width <= 0 || area.Height <= 0 || double.IsNaN(area.X) || double.IsNaN(area.Y) ||
                double.IsInfinity(area.X) || double.IsInfinity(area.Y) || double.IsInfinity(area.Width) || double.IsInfinity(area.Height))
                throw new ArgumentOutOfRangeException(nameof(area));
            Id = id;
            Area = area;
            Primary = primary;
        }
    }

    internal sealed class DesktopMonitorLayout
    {
        /// <summary>
        /// Index 0 is the primary monitor when there is one, and every fallback below uses it.
        /// </summary>
        private readonly Grid[] grids;
        internal DesktopMonitorLayout(IReadOnlyList<DesktopMonitor> monitors, int iconSize, double fontSize)
        {
            if (monitors == null) throw new ArgumentNullException(nameof(monitors));
            if (monitors.Count == 0) throw new ArgumentException("At least one monitor is required.", nameof(monitors));
            if (iconSize < 0) throw new ArgumentOutOfRangeException(nameof(iconSize));
            if (!(fontSize > 0) || double.IsInfinity(fontSize)) throw new ArgumentOutOfRangeException(nameof(fontSize));
            // OrderByDescending puts the primary monitor (true) first. Ties are broken by
            // case-insensitive id, so the order does not depend on the input order. Cells are at
            // least 78 wide. For example, iconSize 48 and fontSize 12 give cells 78 wide and 72
            // tall.
            grids = monitors.OrderByDescending(m => m.Primary).ThenBy(m => m.Id, StringComparer.OrdinalIgnoreCase)
                .Select(m => new Grid(m, Math.Max(iconSize, 76) + 2, iconSize + fontSize + 12))
                .ToArray();
        }

        /// <summary>
        /// Fills the first grid column by column. With 12 rows, index 25 gives column 2, row 1. A
        /// negative index is treated as 0, and the column is not limited here, so GetPoint and
        /// Resolve clamp it later.
        /// </summary>
        internal DesktopIconPosition DefaultPosition(int index)
        {
            Grid first = grids[0];
            index = Math.Max(0, index);
            return new DesktopIconPosition { MonitorId = first.Monitor.Id, Column = index / first.Rows, Row = index % first.Rows };
        }

        /// <summary>
        /// A negative index is decoded into a cell that can lie outside the first grid. For
        /// example, -1 with 12 rows gives column -1, row 11, which is left of the monitor. AtPoint
        /// then snaps it to the monitor that contains that point, or to the nearest one.
        /// </summary>
        internal DesktopIconPosition Migrate(int oldIndex)
        {
            if (oldIndex >= 0) return DefaultPosition(oldIndex);
            Point cell = DragPlacementHelper.GetDesktopCell(oldIndex, grids[0].Rows);
            return AtPoint(grids[0].Point((int)cell.X, (int)cell.Y));
        }

        internal DesktopIconPosition AtPoint(Point point)
        {
            // A point outside every monitor goes to the monitor whose area is nearest by squared
            // distance.
            Grid grid = grids.FirstOrDefault(g => g.Monitor.Area.Contains(point)) ??
                grids.OrderBy(g => DistanceToArea(point, g.Monitor.Area)).First();
            return grid.Nearest(point);
        }

        internal Point GetPoint(DesktopIconPosition position)
        {
            if (position == null) throw new ArgumentNullException(nameof(position));
            // An unknown or null id falls back to the first grid, and the column and row are
            // clamped to that grid.
            Grid grid = FindGrid(position.MonitorId);
            return grid.Point(Clamp(position.Column, grid.Columns), Clamp(position.Row, grid.Rows));
        }

        /// <summary>
        /// The occupied set is matched by exact Point equality, so it must hold points produced by
        /// this layout's Grid.Point. Within each grid, the free cell with the smallest squared
        /// distance to the wanted point wins. Because the comparison is a strict less-than, a tie
        /// keeps the first cell found in column-major order. Other monitors are measured against
        /// the same wanted point. If every cell is occupied, the clamped desired cell on the target
        /// is returned anyway.
        /// </summary>
        internal DesktopIconPosition Resolve(DesktopIconPosition desired, ISet<Point> occupied)
        {
            if (desired == null) throw new ArgumentNullException(nameof(desired));
            if (occupied == null) throw new ArgumentNullException(nameof(occupied));
            Grid target = FindGrid(desired.MonitorId);
            Point wanted = target.Point(Clamp(desired.Column, target.Columns), Clamp(desired.Row, target.Rows));
            foreach (Grid grid in new[] { target }.Concat(grids.Where(g => g != target)))
            {
                DesktopIconPosition best = null;
                double bestDistance = double.MaxValue;
                for (int column = 0; column < grid.Columns; column++)
                    for (int row = 0; row < grid.Rows; row++)
                    {
                        Point candidate = grid.Point(column, row);
                        if (occupied.Contains(candidate)) continue;
                        Vector delta = candidate - wanted;
                        if (delta.LengthSquared >= bestDistance) continue;
                        bestDistance = delta.LengthSquared;
                        best = new DesktopIconPosition { MonitorId = grid.Monitor.Id, Column = column, Row = row };
                    }
                if (best != null) return best;
            }
            return target.Nearest(wanted);
        }

        /// <summary>
        /// The id match ignores case, the same as the ordering in the constructor.
        /// </summary>
        private Grid FindGrid(string id) => grids.FirstOrDefault(g => string.Equals(g.Monitor.Id, id, StringComparison.OrdinalIgnoreCase)) ?? grids[0];
        /// <summary>
        /// Columns and Rows are always at least 1, so the result lies in 0..count-1. With count 12,
        /// -3 becomes 0 and 15 becomes 11.
        /// </summary>
        private static int Clamp(int value, int count) => Math.Max(0, Math.Min(count - 1, value));
        private static double DistanceToArea(Point p, Rect area)
        {
            // Only the side the point lies beyond gives a positive value, and a point inside gives
            // 0. For x = 2000 and an area from 0 to 1920, dx = 80.
            double dx = Math.Max(area.Left - p.X, Math.Max(0, p.X - area.Right));
            double dy = Math.Max(area.Top - p.Y, Math.Max(0, p.Y - area.Bottom));
            return dx * dx + dy * dy;
        }

        private sealed class Grid
        {
            internal readonly DesktopMonitor Monitor;
            internal readonly int Columns;
            internal readonly int Rows;
            private readonly double stepX, stepY, marginX, marginY;
            internal Grid(DesktopMonitor monitor, double width, double height)
            {
                Monitor = monitor;
                // 8 px are kept at each edge, and each cell needs its width plus an 8 px gap. The
                // +8 accounts for the last cell having no trailing gap. On a 1920-wide monitor
                // with 78-wide cells: (1904 + 8) / 86 = 22 columns. Rows use a 16 px gap: on a
                // 1080-high monitor with 72-tall cells, (1064 + 16) / 88 = 12 rows.
                Columns = Math.Max(1, (int)((Math.Max(0, monitor.Area.Width - 16) + 8) / (width + 8)));
                Rows = Math.Max(1, (int)((Math.Max(0, monitor.Area.Height - 16) + 16) / (height + 16)));
                // Margins are 8 unless the monitor is narrower or shorter than one cell, in which
                // case the cell is centred and the margin can reach 0.
                marginX = Math.Min(8, Math.Max(0, (monitor.Area.Width - width) / 2));
                marginY = Math.Min(8, Math.Max(0, (monitor.Area.Height - height) / 2));
                // Spreads the spare width so that the last column ends at the right margin: (1920
                // - 16 - 78) / 21 ≈ 86.95. With one column, the step only serves as the divisor in
                // Nearest.
                stepX = Columns > 1
                    ? (monitor.Area.Width - 2 * marginX - width) / (Columns - 1)
                    : width + 8;
                // Shares the spare height evenly among the rows: 72 + (1080 - 16 - 864) / 12 ≈
                // 88.67.
                stepY = height + Math.Max(0, (monitor.Area.Height - 16 - Rows * height) / Rows);
            }
            /// <summary>
            /// Gives the top-left corner of the cell in the monitor's coordinate space.
            /// </summary>
            internal Point Point(int column, int row) => new Point(Monitor.Area.Left + marginX + column * stepX, Monitor.Area.Top + marginY + row * stepY);
            /// <summary>
            /// The inverse of Point: it rounds to the closest column and row, then clamps them into
            /// the grid.
            /// </summary>
            internal DesktopIconPosition Nearest(Point point) => new DesktopIconPosition
            {
                MonitorId = Monitor.Id,
                Column = DesktopMonitorLayout.Clamp((int)Math.Round((point.X - Monitor.Area.Left - marginX) / stepX), Columns),
                Row = DesktopMonitorLayout.Clamp((int)Math.Round((point.Y - Monitor.Area.Top - marginY) / stepY), Rows)
            };
        }
    }
}
