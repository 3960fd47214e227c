/*
 * Saves and restores the user's order of a ListView's GridView columns as a string of original
 * indexes. SetListLiew snapshots the columns the first time it gets a GridView and applies any
 * order SetColumnOrder received before the view existed. GetColumnOrderIfReordered compares the
 * current order with that snapshot, and ResetIndexes moves the columns back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The order of a list's GridView columns as the user reordered them, kept among the GUI states as the
    /// columns' original indexes in their shown order ("2,0,1,3").
    /// </summary>
    public class GridViewColumnOrderContext
    {
        private readonly string name;
        private GridView gridView;
        private List<GridViewColumn> originalColumns;
        private string pendingOrder;

        public GridViewColumnOrderContext(string name)
        {
            this.name = name;
        }

        public void SetListLiew(ListView listView)
        {
            gridView = (listView != null) ? listView.View as GridView : null;
            if (gridView == null) return;
            // Only the first snapshot is kept, so indexes stay relative to the first column order
            // even if a list is set again.
            if (originalColumns == null) originalColumns = new List<GridViewColumn>(gridView.Columns);
            if (pendingOrder != null) SetColumnOrder(pendingOrder);
        }

        public string GetColumnOrderIfReordered()
        {
            // Without a view the pending order is returned, so an order loaded but not yet applied
            // survives a save.
            if (gridView == null || originalColumns == null) return pendingOrder;

            bool reordered = false;
            string[] indexes = new string[gridView.Columns.Count];
            for (int i = 0; i < indexes.Length; i++)
            {
                int index = originalColumns.IndexOf(gridView.Columns[i]);
                reordered |= index != i;
                indexes[i] = index.ToString();
            }
            // Example: original A,B,C,D shown as C,A,B,D gives "2,0,1,3", while the unchanged
            // order gives null.
            return reordered ? string.Join(",", indexes) : null;
        }

        public void SetColumnOrder(string order)
        {
            // The order stays pending until applied, and a string whose count does not fit the
            // columns stays pending.
            pendingOrder = order;
            if (gridView == null || originalColumns == null) return;

            string[] indexes = order.Split(',');
            if (indexes.Length != originalColumns.Count)
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("{0}: column order '{1}' does not fit {2} columns", name, order, originalColumns.Count);
                return;
            }
            for (int i = 0; i < indexes.Length; i++)
            {
                GridViewColumn column = originalColumns[Int32.Parse(indexes[i])];
                // Places each column at position i in turn. For "2,0,1,3", C moves to 0, giving
                // C,A,B,D, and the later moves leave that unchanged.
                gridView.Columns.Move(gridView.Columns.IndexOf(column), i);
            }
            pendingOrder = null;
        }

        public void ResetIndexes()
        {
            pendingOrder = null;
            if (gridView == null || originalColumns == null) return;

            for (int i = 0; i < originalColumns.Count; i++)
            {
                gridView.Columns.Move(gridView.Columns.IndexOf(originalColumns[i]), i);
            }
        }
    }
}
