/*
 * Feeds the session objects directly with polled CallInfo and UserInfo records, with no PBX
 * connection. It checks what reaches the recording GUI: calls added, updated and removed for a
 * user, users tracked by guid, redial order, night-switch query results, and a failed licence
 * check that leaves demo mode on. Each test builds its own Upper through PbxWrapperCreator, so GUI
 * recordings don't mix.
 */
using System.Reflection;
using pelvovo.pbx;
using pelvovo.pbx.com.pelvovo.www;
using Xunit;

namespace pelvovo.Tests
{
  public class PbxSessionTests
  {
    /// <summary>
    /// Every record belongs to user handle 5 and lists a peer with both e164 and h323 plus the
    /// local "this" number. A conf id, when given, becomes an info entry of type conf.
    /// </summary>
    private static CallInfo CallInfo(int call, int state, bool active, string conf)
    {
      return new CallInfo {
        user = 5, call = call, state = state, active = active,
        No = new[] { new No { type = "peer", e164 = "0711", h323 = "alice", cn = "Alice" }, new No { type = "this", e164 = "10" } },
        info = conf != null ? new[] { new Info { type = "conf", vals = conf } } : null
      };
    }

    [Fact]
    public void PolledCallsOfAUserAreAddedUpdatedAndRemoved()
    {
      RecordingPbxGui gui = new RecordingPbxGui();
      Upper upper = (Upper)new PbxWrapperCreator().create(gui);
      User user = new User(new UserInfo { cn = "Operator", guid = "g", groups = new pelvovo.pbx.com.pelvovo.www.Group[0] }, upper);
      user.set_user_handle(5);

      // Bit 0x80 in the state marks the call inbound: call 7 has it and reads back outbound false,
      // while call 8 lacks it and is outbound. The low four bits hold the ICallState, as the mask
      // with 15 shows.
      user.CallHandler(CallInfo(7, 0x80 | (int)ICallState.SETUP, true, "c1"), upper);
      user.CallHandler(CallInfo(8, (int)ICallState.ALERT, true, null), upper);
      ICall inbound = Assert.IsAssignableFrom<ICall>(user.list_calls.search_call(7));
      Assert.False(inbound.outbound);
      Assert.True(user.list_calls.search_call(8).outbound);
      Assert.Equal("0711", inbound.e164);
      Assert.Equal("alice", inbound.h323);
      Assert.Equal("c1", inbound.confId);
      // The conf id registers the call with the Upper, which counts calls per conference.
      Assert.Equal(1, upper.conf_count_calls("c1"));
      Assert.Equal(2, gui.addedCalls.Count);

      user.CallHandler(CallInfo(7, (int)ICallState.CONNECT, true, "c1"), upper);
      Assert.Equal(ICallState.CONNECT, (ICallState)(user.list_calls.search_call(7).state & 15));

      // An inactive record removes the call, reports that same object to GuiRemoveCall and drops
      // it from the conference count.
      user.CallHandler(CallInfo(7, (int)ICallState.DISC_IN, false, "c1"), upper);
      Assert.Null(user.list_calls.search_call(7));
      Assert.Same(inbound, Assert.Single(gui.removedCalls));
      Assert.Equal(0, upper.conf_count_calls("c1"));
      Assert.Equal(1, user.list_calls.Count);

      CallInfo other = CallInfo(9, (int)ICallState.SETUP, true, null);
      // A record for another user handle is ignored by this user.
      other.user = 6;
      user.CallHandler(other, upper);
      Assert.Null(user.list_calls.search_call(9));
    }

    [Fact]
    public void PolledUsersAreAddedUpdatedAndRemovedByGuid()
    {
      RecordingPbxGui gui = new RecordingPbxGui();
      Upper upper = (Upper)new PbxWrapperCreator().create(gui);
      UserList users = new UserList();
      users.form = gui;
      UserInfo alice = new UserInfo { cn = "Alice", guid = "g-a", active = true, e164 = "10", type = "ep", groups = new[] { new pelvovo.pbx.com.pelvovo.www.Group { group = "Ops" } } };

      // Passing a record with a known guid updates the stored user, and passing it as inactive
      // removes it. The GUI sees add, update and remove in that order.
      users.UserHandler(alice, upper);
      alice.e164 = "11";
      alice.groups[0].active = true;
      users.UserHandler(alice, upper);
      Assert.Equal("11", users.get_user_by_guid("g-a").e164);
      Assert.True(users.get_user_by_guid("g-a").groups[0].active);
      Assert.Equal(IUserType.Ep, users.get_user_by_guid("g-a").usertype);

      alice.active = false;
      users.UserHandler(alice, upper);
      Assert.Null(users.get_user_by_guid("g-a"));
      Assert.Equal(new[] { "add Alice", "update Alice 11", "remove Alice" }, gui.notifications);
    }

    [Fact]
    public void RedialHeadIsTheNumberDialledLast()
    {
      RedialList redial = new RedialList();
      redial.Add(null, "10", null);
      redial.Add(null, "11", null);
      Assert.Equal("11", redial.GetHead().e164);
    }

    [Fact]
    public void NightSwitchStateOfTheQueuesBoolObjectReachesTheGui()
    {
      RecordingPbxGui gui = new RecordingPbxGui();
      Upper upper = (Upper)new PbxWrapperCreator().create(gui);
      WqConfig sales = new WqConfig("wq1", "Sales", "Night", IBoolState.Auto, null, true);

      // Both contexts get the same reply naming the bool object of the Sales queue. The Support
      // context is still reported to the GUI, but its state stays unspecified.
      new WqSetNightSwitchContext(upper, sales, WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_STATE, null)
        .AdminResult("<show><bool name='Sales-nightswitch' value='true'/></show>");
      new WqSetNightSwitchContext(upper, new WqConfig("wq2", "Support", null, IBoolState.Auto, null, true), WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_STATE, null)
        .AdminResult("<show><bool name='Sales-nightswitch' value='true'/></show>");

      Assert.Equal(2, gui.nightSwitchResults.Count);
      Assert.Same(sales, gui.nightSwitchResults[0]);
      Assert.True(sales.volatileBoolStateSpecified);
      Assert.True(sales.volatileBoolState);
      Assert.False(gui.nightSwitchResults[1].volatileBoolStateSpecified);
    }

    [Fact]
    public void LicenceReplyThatFailsTheCheckKeepsDemoMode()
    {
      RecordingPbxGui gui = new RecordingPbxGui();
      Upper upper = (Upper)new PbxWrapperCreator().create(gui);
      upper.PbxLicenseAsync("LIC-1");   // starts the demo timer; no session to send it on

      // The reply pairs the licence string with a key that fails the check. LicenseCompleted is
      // private, so reflection delivers it the way the web service call would.
      object reply = new LicenseCompletedEventArgs(new object[] { "LIC-1:0000-0000-0000-0000" }, null, false, null);
      typeof(Upper).GetMethod("LicenseCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(upper, new[] { reply });

      // The failed check leaves demoMode set and the demo notice in place, and sends no LicOk
      // notification.
      Assert.True((bool)typeof(Upper).GetField("demoMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(upper));
      Assert.Contains("Limiter Demo, running 30min.", gui.notifications);
      Assert.DoesNotContain(gui.notifications, n => n.StartsWith("LicOk"));
    }
  }
}
