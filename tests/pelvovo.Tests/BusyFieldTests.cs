/*
 * Checks two things: that RasterParameters turns a layout's size into cell steps and a canvas
 * position into row and column, and that BFEntryToolTipViewModel.UpdateCalls keeps the entries of
 * ongoing calls while dropping those of ended calls.
 */
using pelvovo.pbx;
using pelvovo.pbx.com.pelvovo.www;
using switchboard;
using Xunit;

namespace pelvovo.Tests
{
  // The busy lamp field's raster and the calls of a lamp's tooltip.
  public class BusyFieldTests
  {
    [Fact]
    public void TheRasterGivesEachPositionItsCellByTheLayoutsSize()
    {
      RasterParameters raster = new RasterParameters();
      // Width 79.5 rounds up to 80 and height stays 32; adding the gap of 2 gives cells of 82 by
      // 34.
      raster.Calculate(new BFLayoutParameter(1, 1, 79.5, 32, 10));
      Assert.Equal(new ulong[] { 82, 34 }, new[] { raster.itemAlignX, raster.itemAlignY });

      ulong row, col;
      raster.RowCol_From_LeftTop(0, 0, out row, out col);
      Assert.Equal(new ulong[] { 0, 0 }, new[] { row, col });
      // Left 327 divided by 82 truncates to column 3, and top 68 divided by 34 gives row 2.
      raster.RowCol_From_LeftTop(3 * 82 + 81, 2 * 34, out row, out col);
      Assert.Equal(new ulong[] { 2, 3 }, new[] { row, col });
      // A negative left clamps to 0, and top 33.9 truncates to 33, which is still short of the 34
      // where the second row starts.
      raster.RowCol_From_LeftTop(-5, 33.9, out row, out col);
      Assert.Equal(new ulong[] { 0, 0 }, new[] { row, col });
    }

    private static ICall Call(int handle, string conf, string peer)
    {
      return new Call(new CallInfo { user = 5, call = handle, state = (int)ICallState.CONNECT, active = true,
        No = new[] { new No { type = "peer", e164 = peer }, new No { type = "this", e164 = "10" } },
        info = conf != null ? new[] { new Info { type = "conf", vals = conf } } : null }, true);
    }

    [Fact]
    public void TheTooltipKeepsTheCallsThatGoOnAndDropsTheOnesThatEnded()
    {
      BFEntryToolTipViewModel tip = new BFEntryToolTipViewModel();
      tip.UpdateCalls(new[] { Call(1, "c1", "0711"), Call(2, "c2", "0712") });
      Assert.Equal(new[] { "c1", "c2" }, System.Linq.Enumerable.Select(tip.Calls, c => c.ConfId));
      CallsResultEntry first = tip.Calls[0];
      first.Info = "Alice";

      // Call 1 goes on and keeps both its entry object and the Info set on it; call 2 is dropped
      // and call 3 is added.
      tip.UpdateCalls(new[] { Call(1, "c1", "0711"), Call(3, "c3", "0713") });
      Assert.Equal(new[] { "c1", "c3" }, System.Linq.Enumerable.Select(tip.Calls, c => c.ConfId));
      Assert.Same(first, tip.Calls[0]);
      Assert.Equal("Alice", first.Info);
      Assert.Equal("0713", tip.Calls[1].For);

      tip.UpdateCalls(new[] { Call(4, null, "0714") });
      Assert.Equal("0714", Assert.Single(tip.Calls).For);
      tip.ClearCalls();
      Assert.Null(tip.Calls);
    }
  }
}
