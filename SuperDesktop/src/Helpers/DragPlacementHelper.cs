/*
 * Holds the pure geometry used while dragging icons. It maps a flat index to a desktop cell, moves
 * a pointer by a pixel offset scaled into the pointer's units, and finds where a dragged item
 * would be inserted among item bounds. The insertion search handles both a single-column list and
 * rows that wrap.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SuperDesktop.Helpers
{
    internal static class DragPlacementHelper
    {
        /// <summary>
        /// Uses floor division, so negative indices map to negative columns. Because C#'s % can
        /// return a negative value, the row is wrapped back into range. For example, -1 with 12
        /// rows gives column -1, row 11.
        /// </summary>
        internal static Point GetDesktopCell(int index, int rows)
        {
            if (rows < 1) throw new ArgumentOutOfRangeException(nameof(rows));
            int column = (int)Math.Floor((double)index / rows);
            int row = index % rows;
            if (row < 0) row += rows;
            return new Point(column, row);
        }

        internal static Point GetVisualPoint(Point pointer, Vector offsetPixels, double scaleX, double scaleY)
        {
            if (!(scaleX > 0) || double.IsInfinity(scaleX)) throw new ArgumentOutOfRangeException(nameof(scaleX));
            if (!(scaleY > 0) || double.IsInfinity(scaleY)) throw new ArgumentOutOfRangeException(nameof(scaleY));
            // Divides each offset by its scale. A 30 px offset at a scale of 1.5 becomes 20.
            return new Point(pointer.X + offsetPixels.X / scaleX,
                             pointer.Y + offsetPixels.Y / scaleY);
        }

        /// <summary>
        /// The bounds are expected in item order. In list view, the result is the first item whose
        /// vertical middle lies below the centre, or the end of the list. Otherwise, the row is
        /// taken from the item whose vertical middle is nearest. Items whose tops lie within 0.5 of
        /// that item's top count as the same row. The result is the first of those items whose
        /// horizontal middle lies right of the centre, or the position after the last item in that
        /// row.
        /// </summary>
        internal static int GetInsertionIndex(IReadOnlyList<Rect> bounds, Point visualCenter, bool isListView)
        {
            if (bounds == null) throw new ArgumentNullException(nameof(bounds));
            if (bounds.Count == 0) return 0;
            if (isListView)
            {
                for (int i = 0; i < bounds.Count; i++)
                {
                    if (visualCenter.Y < bounds[i].Top + bounds[i].Height / 2)
                        return i;
                }
                return bounds.Count;
            }

            if (visualCenter.Y < bounds[0].Top) return 0;
            if (visualCenter.Y > bounds[bounds.Count - 1].Bottom) return bounds.Count;

            int row = 0;
            double best = double.MaxValue;
            for (int i = 0; i < bounds.Count; i++)
            {
                double distance = Math.Abs(visualCenter.Y - (bounds[i].Top + bounds[i].Height / 2));
                if (distance < best)
                {
                    row = i;
                    best = distance;
                }
            }

            int insertion = row + 1;
            for (int i = 0; i < bounds.Count; i++)
            {
                if (Math.Abs(bounds[i].Top - bounds[row].Top) > .5) continue;
                if (visualCenter.X < bounds[i].Left + bounds[i].Width / 2) return i;
                insertion = i + 1;
            }
            return insertion;
        }
    }
}
