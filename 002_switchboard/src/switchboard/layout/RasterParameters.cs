using System;

namespace switchboard
{
    /// <summary>
    /// A layout of the busy lamp field's entries (swbusyfield.xml, else EntryLayoutData): size, font size and the
    /// entry template it selects.
    /// </summary>
    public class BFLayoutParameter
    {
        public int idx;
        public int template;
        public double width;
        public double height;
        public double fontsize;

        public BFLayoutParameter(int idx, int template, double width, double height, double fontSize)
        {
            this.idx = idx;
            this.template = template;
            this.width = width;
            this.height = height;
            this.fontsize = fontSize;
        }
    }

    /// <summary>
    /// The raster of a busy lamp field canvas: an entry's cell is its size and a gap; row and column follow from
    /// the position.
    /// </summary>
    public class RasterParameters
    {
        // the space between two entries
        internal const ulong gap = 2;

        public ulong itemAlignX;
        public ulong itemAlignY;
        public ulong itemsPerRow = 1;

        public RasterParameters()
        {
            Calculate(new BFLayoutParameter(0, 0, 58, 32, 9));
        }

        public void Calculate(BFLayoutParameter layout)
        {
            itemAlignX = (ulong)Math.Ceiling(layout.width) + gap;
            itemAlignY = (ulong)Math.Ceiling(layout.height) + gap;
        }

        public void RowCol_From_LeftTop(double left, double top, out ulong row, out ulong col)
        {
            row = (ulong)Math.Max(0, top) / itemAlignY;
            col = (ulong)Math.Max(0, left) / itemAlignX;
        }
    }
}
