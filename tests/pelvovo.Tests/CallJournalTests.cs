/*
 * Exercises the call list and journal types from outside: CallEntry's display texts and state
 * tracking, the journal's filtered views and sub entries, the mail query for a call, and an LDAP
 * entry built from a scripted response. Calls are built from CallInfo records with a peer number
 * and a this-side number. Journal entries come from one helper that varies only the starting state
 * and the direction.
 */
using System;
using System.Collections.Generic;
using pelvovo.ldap;
using pelvovo.pbx;
using pelvovo.pbx.com.pelvovo.www;
using pelvovo.util;
using switchboard;
using Xunit;

namespace pelvovo.Tests
{
  // The call lists' entries and the call journal, as the call screens and Window1 use them.
  public class CallJournalTests
  {
    private static Call NewCall(int state, params No[] nos)
    {
      return new Call(new CallInfo { user = 5, call = 7, state = state, active = true, No = nos, info = new[] { new Info { type = "conf", vals = "c1" } } });
    }

    private static readonly No Peer = new No { type = "peer", e164 = "0711", h323 = "alice" };
    private static readonly No This = new No { type = "this", e164 = "10", h323 = "op" };

    /// <summary>
    /// A journal call entry for number 0711 that differs only in its starting state and direction,
    /// the two values the filter test relies on.
    /// </summary>
    private static JournalEntry Journal(int highestState, bool outbound)
    {
      return new JournalEntry(null, JournalEntry.JournalEntryType.CallEntry, "j", null, 0, "0711", null, null, null, null, highestState, outbound, false, DateTime.Now, TimeSpan.Zero);
    }

    [Fact]
    public void CallDisplayShowsTheCallerForWhomAndTheDiversion()
    {
      Call call = NewCall(0x80 | (int)ICallState.ALERT, Peer, This);
      string thisSide = "", peer = "", display = "";
      CallEntry.Display(call, ref thisSide, ref peer, ref display);
      // Each side shows as its number and name joined by a colon, so e164 10 with h323 op gives
      // 10:op; the display text stays empty.
      Assert.Equal(new[] { "10:op", "0711:alice", "" }, new[] { thisSide, peer, display });

      string from = "Anonymous", forWho = null, info = "";
      bool newCall, diverted;
      CallEntry.Display(call, ref from, ref forWho, ref info, out newCall, out diverted, "10", "op");
      Assert.Equal("0711:alice", from);
      Assert.Equal("10:op", forWho);
      // The alerting call with bit 0x80 set counts as new and is not marked as diverted.
      Assert.True(newCall);
      Assert.False(diverted);

      Call hidden = NewCall((int)ICallState.CONNECT, new No { type = "peer" }, This);
      from = "Anonymous";
      CallEntry.Display(hidden, ref from, ref forWho, ref info, out newCall, out diverted, "10", null);
      // A peer with neither number nor name leaves the preset Anonymous in place, and a connected
      // call does not count as new.
      Assert.Equal("Anonymous", from);
      Assert.False(newCall);
    }

    [Fact]
    public void CallEntryKeepsTheHighestStateBeforeTheDisconnectAndTheHold()
    {
      Call call = NewCall(0x80 | (int)ICallState.ALERT, Peer, This);
      CallEntry entry = new CallEntry(call, "0711:alice", "10:op", "", call.state, false, 1);
      // The entry's state is the bare ALERT, without the 0x80 bit that the call's state carries.
      Assert.Equal((int)ICallState.ALERT, entry.CallState);

      call.state = (int)ICallState.CONNECT | CallEntry.HoldBit;
      entry.UpdateCall(call);
      Assert.True(entry.IsOnHold);

      call.state = (int)ICallState.DISC_IN;
      entry.UpdateCall(call);
      // Moving from hold to a disconnect clears IsOnHold, and CallState follows to DISC_IN.
      Assert.False(entry.IsOnHold);
      Assert.Equal((int)ICallState.DISC_IN, entry.CallState);

      // the journal keeps the highest state the call reached: connected, not disconnected; a parked call was connected
      JournalEntry journal = Journal((int)ICallState.ALERT, false);
      journal.JournalUpdateEntry(entry, call);
      Assert.Equal((int)ICallState.CONNECT, journal.CallState);

      Call parkedCall = NewCall((int)ICallState.PARKED, Peer);
      JournalEntry parked = Journal((int)ICallState.SETUP, false);
      parked.JournalUpdateEntry(new CallEntry(parkedCall, null, null, null, parkedCall.state, false, 1), parkedCall);
      Assert.Equal((int)ICallState.CONNECT, parked.CallState);
    }

    [Fact]
    public void JournalFiltersFollowTheCallsAndClearOnlyWhatTheyShow()
    {
      JournalEntries master = new JournalEntries();
      JournalEntry missed = Journal((int)ICallState.ALERT, false);
      JournalEntry outgoing = Journal((int)ICallState.CONNECT, true);
      master.PrependCall(missed);
      master.PrependCall(outgoing);

      // ShowAll hands back the master list itself rather than a copy, so any change made through
      // it shows in the master.
      Assert.Same(master, master.GetFilteredEntries(JournalEntries.JournalFilter.ShowAll));
      JournalEntries alerts = master.GetFilteredEntries(JournalEntries.JournalFilter.ShowInboundAlert);
      // missed is inbound and stopped at ALERT, so it is the only inbound alert; outgoing is the
      // only outbound entry, and no inbound entry reached CONNECT.
      Assert.Equal(new[] { missed }, alerts);
      Assert.Equal(new[] { outgoing }, master.GetFilteredEntries(JournalEntries.JournalFilter.ShowOutbound));
      Assert.Empty(master.GetFilteredEntries(JournalEntries.JournalFilter.ShowInboundConnect));

      // the call is answered: it leaves the missed calls; a new missed call comes in at the top
      missed.CallState = (int)ICallState.CONNECT;
      alerts.TestFilter_PrependOrRemove(missed);
      Assert.Empty(alerts);
      JournalEntry another = Journal((int)ICallState.SETUP, false);
      // A new inbound call in SETUP belongs to the alert view.
      alerts.TestFilter_PrependOrRemove(another);
      Assert.Equal(new[] { another }, alerts);
      master.TestFilter_PrependOrRemove(another);
      Assert.Equal(2, master.Count);

      master.ClearByFilter(JournalEntries.JournalFilter.ShowOutbound);
      // Clearing by the outbound filter removes only outgoing and leaves the inbound missed call.
      Assert.Equal(new[] { missed }, master);
    }

    [Fact]
    public void JournalEntryCollectsTheCallsEventsAndItsUpdates()
    {
      JournalEntry master = Journal((int)ICallState.ALERT, false);
      Assert.Null(master.GetDetails());
      Assert.Null(master.GetLastEvent());

      foreach (CallDispatchEvent.CallDispatchEventType type in new[] { CallDispatchEvent.CallDispatchEventType.Park, CallDispatchEvent.CallDispatchEventType.DestinationBusy })
      {
        // Each event entry carries number 20, name bob and the event type's name as text; Park is
        // added before DestinationBusy, which then counts as the last event.
        master.AddSubEntry(new JournalEntry(null, JournalEntry.JournalEntryType.EventEntry, null, null, 0, "20", "bob", null, null, type.ToString(), 0, false, false, DateTime.Now, TimeSpan.Zero));
      }
      Assert.True(master.HasSubEntries);
      Assert.Equal(CallDispatchEvent.CallDispatchEventType.DestinationBusy, master.GetLastEvent().EventType);

      JournalEntries details = master.GetDetails();
      // The details list a clone of the master call entry first, carrying its number 0711, then
      // the two events.
      Assert.Equal(3, details.Count);
      Assert.Equal(JournalEntry.JournalEntryType.CallEntryClone, details[0].JeType);
      Assert.Equal("0711", details[0].E164);
      Assert.Equal("20:bob", details[2].E164H323Display);

      // Updating from an LDAP entry sets both the entry's display and its name to the name that
      // was found.
      master.JournalUpdateEntry(new SearchResultLdapEntry("Alice Example", 0));
      Assert.Equal("Alice Example", master.EntryDisplay);
      Assert.Equal("Alice Example", master.NameDisplay);
    }

    [Fact]
    public void MailAboutACallIsEncodedOnce()
    {
      // the journal menu's parameter is split at ';': its parts come encoded, and the mailto query takes them as they are
      string subject = Util.UrlEncodeSparse("Call; from 0711");
      // UrlEncodeSparse writes ';' as %3B and the space as %20, each as two hex digits.
      Assert.Equal("Call%3B%20from%200711", subject);
      // QueryStringForMail adds no encoding of its own, so %3B stays as it is instead of becoming
      // %253B.
      Assert.Equal("?subject=Call%3B%20from%200711&body=a%0Ab", Util.QueryStringForMail(subject, Util.UrlEncodeSparse("a\nb")));
      Assert.Equal("", Util.QueryStringForMail(null, ""));
    }

    // an LDAP response of one entry, as ILdap hands it to the reverse lookup's receiver
    class OneEntryLdap : ILdap
    {
      private readonly Queue<string[]> attrs = new Queue<string[]>();
      private bool read;
      public OneEntryLdap(params string[][] attrs) { foreach (string[] a in attrs) this.attrs.Enqueue(a); }
      /// <summary>
      /// Only the first call reports an object, so the response holds exactly one entry.
      /// </summary>
      public bool GetNextObject(object ctx) { bool first = !read; read = true; return first; }
      public bool GetNextAttribute(object ctx, out string name, out string value)
      {
        // Each call hands out the next name and value pair in the given order, and reports false
        // once the queue is empty.
        string[] a = attrs.Count > 0 ? attrs.Dequeue() : null;
        name = a != null ? a[0] : null;
        value = a != null ? a[1] : null;
        return a != null;
      }
      public void Clear() { }
      public void Query(string server, ulong port, bool ldapTLS, string user, string pw, string baseDN, string filter, string[] attrs, ulong sizeLimit, object userContext) { }
      public void RewindAttributes(object ctx) { }
      public void RewindResponse(object ctx) { }
      public string CalcDisplayFromReverseLookupResponse(ILdapConfig config, object ctx, int matchedIndex) { return null; }
      public bool IsReverseLookupMatching(ILdapConfig config, string lookupNumber, object ctx, out int matchedIndex) { matchedIndex = 0; return true; }
      public string CalcDisplayFromForwardResponse(ILdapConfig config, object ctx) { return null; }
      public string GetSupportStatistics() { return null; }
    }

    [Fact]
    public void CallersLdapEntryKeepsDetailsAndNumbersInTheConfiguredOrder()
    {
      ILdapConfig config = ILdapUtil.ConfigFromXml(ILdapUtil.XmlFromAttrs("ldap.example.org", false, null, null, "dc=example,dc=org",
        "telephoneNumber:Office,mobile", "sn,givenName", "displayName", "department,mail", "49", "7031", "0", "0", "00", null, null));
      OneEntryLdap ldap = new OneEntryLdap(new[] { "mobile", "+49 171 1" }, new[] { "givenName", "Alice" }, new[] { "sn", "Example" },
        new[] { "telephoneNumber", "+49 7031 2" }, new[] { "mail", "alice@example.org" }, new[] { "department", "Sales" });

      SearchResultLdapEntry entry = new SearchResultLdapEntry("Example, Alice", ldap, config, new object());

      Assert.Equal("Example, Alice", entry.Display);
      // Display is taken as given, while the short display puts givenName before sn, as in Alice
      // Example.
      Assert.Equal("Alice Example", entry.DisplayShort);
      Assert.Equal("alice@example.org", entry.Detail_mail);
      Assert.Equal("Sales", entry.Detail_department);
      // The response lists mobile first, yet telephoneNumber is selected first, following the
      // configured order telephoneNumber:Office,mobile.
      Assert.Equal("+49 7031 2", entry.SelectedNumber.Number);
      entry.RNumButtonClick();
      Assert.Equal("+49 171 1", entry.SelectedNumber.Number);
      // Stepping right past the last number wraps back to the first one.
      entry.RNumButtonClick();
      Assert.Equal("+49 7031 2", entry.SelectedNumber.Number);
      // Stepping left from the first number wraps to the last one.
      entry.LNumButtonClick();
      Assert.Equal("+49 171 1", entry.SelectedNumber.Number);
    }
  }
}
