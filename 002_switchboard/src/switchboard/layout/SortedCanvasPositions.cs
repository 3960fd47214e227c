using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows;

using pelvovo.appwebsocket;

namespace switchboard
{
    /// <summary>
    /// Holds the objects stored under one column key within a lineup.
    /// </summary>
    class CanvasCell // key = col
    {
        internal UInt64 key = 0; // col
        List<IBFObject> entries;  // there is only one entry in most cases, list is not really necessary

        public CanvasCell(UInt64 key)
        {
            this.key = key;
            entries = new List<IBFObject>();
        }

        internal int Count()
        {
            if (this.entries == null)
            {
                return 0;
            }
            return this.entries.Count;
        }

        internal void Remove(IBFObject bfo)
        {
            entries.Remove(bfo);
        }

        internal void Add(IBFObject bfo)
        {
            entries.Add(bfo);
        }
        internal void QueryAllCellContent(List<IBFObject> list, Hashtable excludes)
        {
            foreach (IBFObject bfo in entries)
            {
                if (excludes != null)
                {
                    if (excludes.ContainsKey(bfo.IBFObject_GetGuid()))
                    {
                        continue;
                    }
                }
                list.Add(bfo);
            }
        }

        internal void QueryAllCellContent(List<IBFObject> list, UInt64 fromCell, UInt64 toCell, Hashtable excludes)
        {
            foreach (IBFObject bfo in entries)
            {
                if (excludes != null)
                {
                    if (excludes.ContainsKey(bfo.IBFObject_GetGuid()))
                    {
                        continue;
                    }
                }

                // The range test uses the cell key, not the object, so every non-excluded entry of
                // the cell is added or none is. Both bounds are inclusive.
                if (this.key >= fromCell && this.key <= toCell)
                {
                    list.Add(bfo);
                }
            }
        }

        internal void QueryAllCellContent(List<IBFObject> list)
        {
            foreach (IBFObject bfo in entries)
            {
                list.Add(bfo);
            }
        }

        internal void RealignAll(
            double curLineUp,
            double curCell,
            BFLayoutParameter bfLayout,
            RasterParameters rasterParams)
        {
            foreach (IBFObject bfo in this.entries)
            {
                if (bfLayout != null)
                {
                    bfo.IBFObject_LayoutChanged(bfLayout);
                }
                bfo.IBFObject_SetCanvasTopLeft(curCell, curLineUp, rasterParams);
            }
        }
    } // endof class CanvasCell

    //###################################################

    class CanvasLineup
    {
        internal UInt64 key = 0;
        /// <summary>
        /// Cells keyed by column, kept in ascending order, so Values[0] is leftmost and the last
        /// value is rightmost.
        /// </summary>
        SortedList<UInt64, CanvasCell> cells;

        public CanvasLineup(UInt64 key)
        {
            this.key = key;
            this.cells = new SortedList<UInt64, CanvasCell>();
        }

        internal int Count()
        {
            if (this.cells == null)
            {
                return 0;
            }
            return this.cells.Count;
        }

        internal CanvasCell GetCell(UInt64 keyCell)
        {
            if (!this.cells.ContainsKey(keyCell))
            {
                return null;
            }
            return this.cells[keyCell];
        }

        internal CanvasCell GetOrAddCell(UInt64 keyCell)
        {
            CanvasCell cell = this.GetCell(keyCell);
            if (cell == null)
            {
                cell = new CanvasCell(keyCell);
                this.cells.Add(keyCell, cell);
            }
            return cell;
        }

        internal void QueryAllCellContent(List<IBFObject> list, Hashtable excludes)
        {
            if (this.cells.Count <= 0)
            {
                return;
            }

            foreach (CanvasCell c in this.cells.Values)
            {
                c.QueryAllCellContent(list, excludes);
            }
        }

        internal void QueryAllCellContent(List<IBFObject> list, UInt64 fromCell, UInt64 toCell, Hashtable excludes)
        {
            if (this.cells.Count <= 0)
            {
                return;
            }

            foreach (CanvasCell c in this.cells.Values)
            {
                c.QueryAllCellContent(list, fromCell, toCell, excludes);
            }
        }

        internal void QueryAllCellContent(List<IBFObject> list)
        {
            if (this.cells.Count <= 0)
            {
                return;
            }

            foreach (CanvasCell c in this.cells.Values)
            {
                c.QueryAllCellContent(list);
            }
        }

        internal void RealignAll(
            double curLineup, 
            double cellAlign, 
            BFLayoutParameter bfLayout,
            RasterParameters rasterParams)
        {
            // Renumbers occupied cells to 0, cellAlign, 2*cellAlign… in their old order, closing
            // gaps. With keys 30, 95, 400 and cellAlign 40 they become 0, 40, 80. The cast
            // truncates, so 40.7 gives steps of 40.
            SortedList<UInt64, CanvasCell> newCells = new SortedList<UInt64, CanvasCell>();

            UInt64 curCell = 0;
            while (this.cells.Count > 0)
            {
                // Always taking the smallest remaining key keeps the left-to-right order.
                CanvasCell c = this.cells.Values[0];
                this.cells.RemoveAt(0);

                // The cell key is updated together with its map key; RemoveCell finds a cell
                // through cell.key.
                c.key = curCell;
                c.RealignAll(curLineup, curCell, bfLayout, rasterParams);
                newCells.Add(curCell, c);
                curCell = curCell + (UInt64)cellAlign;
            }

            this.cells = newCells;
        }

        /// <summary>
        /// If cell.key does not match a stored key, nothing is removed.
        /// </summary>
        internal void RemoveCell(CanvasCell cell)
        {
            if (this.cells.ContainsKey(cell.key))
            {
                this.cells.Remove(cell.key);
            }
        }

        internal CanvasCell GetLastCell()
        {
            if (this.cells == null || this.cells.Count <= 0)
            {
                return null;
            }
            return this.cells.Values[this.cells.Count-1];
        }
    } // endof class CanvasLineup

    //###################################################

    class CanvasLineups
    {
        /// <summary>
        /// Lineups keyed by row (top), ascending.
        /// </summary>
        SortedList<UInt64, CanvasLineup> lineUps;

        public CanvasLineups()
        {
            this.lineUps = new SortedList<UInt64, CanvasLineup>();
        }

        internal CanvasLineup GetLineup(UInt64 keyLineup)
        {
            if (!this.lineUps.ContainsKey(keyLineup))
            {
                return null;
            }
            return this.lineUps[keyLineup];
        }

        internal CanvasLineup GetOrAddLineup(UInt64 keyLineup)
        {
            CanvasLineup canvasLinup = this.GetLineup(keyLineup);
            if (canvasLinup == null)
            {
                canvasLinup = new CanvasLineup(keyLineup);
                this.lineUps.Add(keyLineup, canvasLinup);
            }
            return canvasLinup;
        }

        internal CanvasCell GetCell(UInt64 keyLineup, UInt64 keyCell)
        {
            CanvasLineup canvasLinup = this.GetLineup(keyLineup);
            if (canvasLinup == null)
            {
                return null;
            }
            return canvasLinup.GetCell(keyCell);
        }

        internal void QueryAllCellContent(List<IBFObject> list, Hashtable excludes)
        {
            if (this.lineUps.Count <= 0)
            {
                return;
            }

            foreach (CanvasLineup l in this.lineUps.Values)
            {
                l.QueryAllCellContent(list, excludes);
            }
        }

        internal void QueryAllCellContent(List<IBFObject> list)
        {
            if (this.lineUps.Count <= 0)
            {
                return;
            }

            foreach (CanvasLineup l in this.lineUps.Values)
            {
                l.QueryAllCellContent(list);
            }
        }

       /// <summary>
       /// Scans every lineup; the start row is inclusive.
       /// </summary>
       internal void QueryLineupAndGreaterLineUps(List<IBFObject> list, ulong startValue)
        {
            foreach (CanvasLineup l in this.lineUps.Values)
            {
                if (l.key >= startValue)
                {
                    l.QueryAllCellContent(list, null);
                }
            }
        }

        internal void QueryWithinRect(List<IBFObject> list, UInt64 fromLineup, UInt64 toLineup, UInt64 fromCell, UInt64 toCell, Hashtable excludes)
        {
            foreach (CanvasLineup l in this.lineUps.Values)
            {
                if (l.key >= fromLineup && l.key <= toLineup)
                {
                    l.QueryAllCellContent(list, fromCell, toCell, excludes);
                }
            }
        }

        /// <summary>
        /// Lineups are ascending, so this returns the topmost lineup in the inclusive range, or
        /// null.
        /// </summary>
        internal CanvasLineup QueryFirstLineWithinRect(UInt64 fromLineup, UInt64 toLineup)
        {
            foreach (CanvasLineup l in this.lineUps.Values)
            {
                if (l.key >= fromLineup && l.key <= toLineup)
                {
                    return l;
                }
            }
            return null;
        }

        internal void RealignAll(
            BFLayoutParameter bfLayout,
            RasterParameters rasterParams)
        {
            // Rows are renumbered the same way as cells. With itemAlignY 50, three lineups get
            // keys 0, 50, 100.
            double lineAlign = rasterParams.itemAlignY;
            double cellAlign = rasterParams.itemAlignX;

            SortedList<UInt64, CanvasLineup> newLineups = new SortedList<UInt64, CanvasLineup>();

            UInt64 curLineup = 0;
            while(this.lineUps.Count > 0)
            {
                CanvasLineup l = this.lineUps.Values[0];
                this.lineUps.RemoveAt(0);
                
                l.key = curLineup;
                l.RealignAll(curLineup, cellAlign, bfLayout, rasterParams);
                newLineups.Add(curLineup, l);
                curLineup = curLineup + (UInt64)lineAlign;
            }

            this.lineUps = newLineups;
        }

        internal void RemoveLineup(CanvasLineup lineup)
        {
            if (this.lineUps.ContainsKey(lineup.key))
            {
                this.lineUps.Remove(lineup.key);
            }
        }

        internal CanvasLineup GetLastLineup()
        {
            if (this.lineUps == null || this.lineUps.Count <= 0)
            {
                return null;
            }
            return this.lineUps.Values[this.lineUps.Count - 1];
        }
    } // endof class CanvasLineups

    //###################################################

    class SortedCanvasPositions
        // conceptually a 2d representation of the canvas => a sort of Map, pK1 = Line, pK2 = Col
        // entries are arranged in a pseudo "map", pK1 = Line, pK2 = Col
        // with constant raster positioning
        // still this is an approximation, there are several objects within a cell / location
        // however it makes it easier to find groups of objects => it is just faster
        // btw, storing all content in a RTree won't help either as overlapping objects are the norm in this system => widtho and heighto depend on zooming
    {
        /// <summary>
        /// Row and column keys are the object's top and left truncated to UInt64, e.g. top 12.9 is
        /// stored under row 12.
        /// </summary>
        CanvasLineups rows;

        // when set a realign all must be done
        // ATTN: realignment does not update ALL cell content => only those where objects ARE i.e. rows are not initialized for each cell
        // Therefore it still seems to be a good idea to ALWAYS realign the complete canvas at 
        // a) very start
        // b) on pseudo realtime scroll 
        //      IMO this cannot be avoided when pseudo real time scrolling is used
        //      AS the canvas jumps VISIBLE starting topleft on _EACH_ zoomv_changed event
        //      => this _jump_ must be "rastered" for the user as the users gets an impression of a "snapping" canvas
        //      => therefore this _jump_ must be adjusted after each zoomv_changed event
        //      => if so objects have to move and therefore the canvas must be realigned
        // c) canvasdragged (this simplifies moving => just realign)
        // d) user moved a BF => prevents the need for
        // -- maintaining a list of realigned cells so far 
        // -- initializing cell with rows (cols are initialized in the process)
        // -- checking every cell for unrealigned objects on dragging
        // -- prevents loops
        // -- items objects that have been added while dragging canvas but have to be realigned (items added by client receive this at canvasLastTopLeft)
        // -- items added while dragging must be realigned (items added by client receive canvasLastTopleft = current canvas topleft) => issue as they are set on a specific raster position that is neither rastered nor -- caused by using the user position as center point - the current pseudo topleft!!
        internal bool IsRealignmentNeeded;

        public SortedCanvasPositions()
        {
            this.rows = new CanvasLineups();
        }

        internal void Remove(IBFObject bfo)
        {
            double newLeft;
            double newTop;
            // The cell is located from the object's stored top-left. This must run before that
            // position changes, or the object is looked for in the wrong cell and stays where it
            // was.
            bfo.IBFObject_GetCanvasTopLeft(out newLeft, out newTop);

            CanvasLineup lineup = this.rows.GetLineup((UInt64)newTop);
            CanvasCell cell = (lineup != null) ? lineup.GetCell((UInt64)newLeft) : null;

            if (cell != null)
            {
                cell.Remove(bfo);
                // Empty cells and lineups are pruned, so the GetLast and First queries only see
                // occupied positions.
                if (cell.Count() <= 0)
                {
                    lineup.RemoveCell(cell);
                }
            }

            if (lineup != null && lineup.Count() <= 0)
            {
                this.rows.RemoveLineup(lineup);
            }
        }

        internal void Update(
            IBFObject bfo, 
            double newLeft, 
            double newTop,
            RasterParameters rasterParams)
        {
            // Removal uses the old position, so it must run before SetCanvasTopLeft overwrites it.
            Remove(bfo);

            CanvasLineup lineup = this.rows.GetOrAddLineup((UInt64)newTop);
            // Keys come from the requested newLeft and newTop, truncated.
            CanvasCell cell = lineup.GetOrAddCell((UInt64)newLeft);
            bfo.IBFObject_SetCanvasTopLeft(newLeft, newTop, rasterParams);
            cell.Add(bfo);
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is found; the same holds for
        /// QueryWithinRect and QueryAll.
        /// </summary>
        internal List<IBFObject> QueryLineAndLinesBelow(double top)
        {
            List<IBFObject> list = new List<IBFObject>();

            UInt64 key = (UInt64) top;
            this.rows.QueryLineupAndGreaterLineUps(list, key);

            if (list.Count <= 0)
            {
                return null;
            }

            return list;
        }

        internal List<IBFObject> QueryAllCellContent(UInt64 row, UInt64 col)
        {
            CanvasCell cell = rows.GetCell(row, col);
            if (cell != null)
            {
                List<IBFObject> list = new List<IBFObject>();
                cell.QueryAllCellContent(list);
                return list;
            }

            return null;
        }

        internal List<IBFObject> QueryWithinRect(Rect rect, Hashtable excludes)
        {
            // All rect edges are truncated to keys and both ends are inclusive, so an object keyed
            // exactly at Bottom or Right is included.
            UInt64 fromLineup = (UInt64)rect.Top;
            UInt64 toLineup = (UInt64)rect.Bottom;
            UInt64 fromCell = (UInt64)rect.Left;
            UInt64 toCell = (UInt64)rect.Right;

            List<IBFObject> list = new List<IBFObject>();
            this.rows.QueryWithinRect(list, fromLineup, toLineup, fromCell, toCell, excludes);

            if (list.Count <= 0)
            {
                return null;
            }

            return list;
        }

        internal List<IBFObject> QueryAll()
        {
            List<IBFObject> list = new List<IBFObject>();
            this.rows.QueryAllCellContent(list);

            if (list.Count <= 0)
            {
                return null;
            }

            return list;
        }

        internal bool QueryFirstLineWithinRect(Rect rect, out UInt64 line)
        {
            // line stays 0 when false is returned, so check the result before using it.
            line = 0;

            UInt64 fromLineup = (UInt64)rect.Top;
            UInt64 toLineup = (UInt64)rect.Bottom;

            CanvasLineup lineup = this.rows.QueryFirstLineWithinRect(fromLineup, toLineup);
            if (lineup != null)
            {
                line = lineup.key;
                return true;
            }
            return false;
        }

        // uses a TOPLeft (x_min, y_min) as start
        // for row aligned selections or a _not_ row aligned selection this should work but is not the best solution
        // a realigned canvas usually leads to (before using FillGaps) row alignment with lines that contain objects only (empty lines are squeezed by FillGaps)
        // note: lines that start before or end after exclude are NOT moved 
        //       BUT intermediately empty lines are moved but rows are added NOT to exclude but to cells below - _not_ an issue with fillgap as the user won't recognize

        internal void MoveLineAndLinesBelow(double topStart, double vectorY, Hashtable excludes, RasterParameters rasterParams)
        {
            // The list is collected before any Update. Updating while enumerating the lineups
            // would change the lists being walked, and objects moved down could be visited again.
            List<IBFObject> list = this.QueryLineAndLinesBelow(topStart);
            if (list == null)
            {
                return;
            }
            foreach (IBFObject bfo in list)
            {
                // Exclusion is by guid. An excludes value that is not an IBFObject counts as not
                // excluded.
                IBFObject exclude = (excludes != null) ? excludes[bfo.IBFObject_GetGuid()] as IBFObject : null;
                if (excludes == null || exclude == null)
                {
                    double newLeft;
                    double newTop;
                    bfo.IBFObject_GetCanvasTopLeft(out newLeft, out newTop);
                    this.Update(bfo, newLeft, newTop + vectorY, rasterParams);
                }
            }
        }

        internal void RealignAll(
            BFLayoutParameter bfLayout,
            RasterParameters rasterParams)
        {
            this.rows.RealignAll(bfLayout, rasterParams);
            // This is the only place where the flag is cleared.
            IsRealignmentNeeded = false;
        }

        internal void GetLastTopLeft(out UInt64 x, out UInt64 y)
        {
            // The last position is the rightmost cell of the bottom lineup. An empty canvas yields
            // (0,0), the same as an object at the origin.
            CanvasLineup lineup = this.rows.GetLastLineup();
            CanvasCell cell = (lineup != null) ? lineup.GetLastCell() : null;
            if (cell != null)
            {
                x = cell.key;
                y = lineup.key;
                return;
            }

            x = 0;
            y = 0;
        }

    } // endof class SortedCanvasPositions
}
