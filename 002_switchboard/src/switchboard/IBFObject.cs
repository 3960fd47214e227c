/*
 * Declares what an object placed on a BFCanvasControl exposes: its grid column and row, selection
 * state and selection point, a guid string, canvas coordinates set against raster parameters, its
 * user control, and layout-change notification.
 */
using System.Windows;
using System.Windows.Controls;

namespace switchboard
{
    public interface IBFObject
    {
        ulong IBFObject_Col { get; }
        ulong IBFObject_Row { get; }
        Point IBFObject_PosOfSelection { get; }
        object IBFObject_SelfRef { get; }

        string IBFObject_GetGuid();

        BFCanvasControl IBFObject_Tab { get; set; }
        bool IBFObject_Selected { get; set; }

        void IBFObject_SetCanvasTopLeft(double left, double top, RasterParameters rasterParams);
        void IBFObject_GetCanvasTopLeft(out double left, out double top);
        UserControl IBFObject_GetUserControl();
        void IBFObject_LayoutChanged(BFLayoutParameter layout);

    }
}
