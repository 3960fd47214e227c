/*
 * Declares which axes a thumb may drag along, or that there is no thumb.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace switchboard
{
  public enum MyThumbMode { DRAG_XY, DRAG_X_ONLY, DRAG_Y_ONLY, DRAG_NO_THUMB }
}
