/*
 * Represents one call in a call list and keeps its texts, state, hold flag and duration in
 * bindable properties, filled from an ICall at construction and refreshed by UpdateCall. The
 * static Display overloads turn an ICall's party numbers into caller, callee, "for" and info
 * texts, writing only parts that are not empty. The CallState setter also records in
 * highestCallState the furthest state reached up to CONNECT. CallEntries holds the entries of one
 * list and runs a one-second DispatcherTimer that calls UpdateDuration on each entry while the
 * list has calls.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// A call in one of the call lists (incoming, outgoing, parked, transferred, waiting queue).
    /// </summary>
    public class CallEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Each entry starts as Available; see _stateTransferTarget.
        /// </summary>
        public enum BusyStateTransferTarget
        {
            Busy,
            Attention,
            Available
        }

        // bit of ICall.state: the call is on hold (bits 0-3 are the ICallState, 0x80 the direction)
        internal const int HoldBit = 0x100;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays 0 when the entry is built without an ICall.
        /// </summary>
        internal int call_handle;
        /// <summary>
        /// Changes only through the CallState setter, which raises it and never lowers it.
        /// </summary>
        internal int highestCallState;
        internal int delayedRemovalTick;
        /// <summary>
        /// Taken from the ICall at construction; UpdateCall fills it only while it is still null,
        /// so the first conference id seen stays.
        /// </summary>
        internal string confID;
        internal string journalID;
        internal bool dontAddToJournal;
        internal bool isDiscOperatorTriggered;
        // events dispatched for this call while it had no journal entry yet (CallDispatchEvent by event type)
        internal Hashtable dispatchEvents;

        private string _from;
        private string _for;
        private string _info;
        private string _e164;
        private string _h323;
        private int _callState;
        private int _cause;
        private int _listIndex;
        private bool _isAnonymous;
        private bool _isDivertedCall;
        private bool _isFallBackCall;
        private bool _isOnHold;
        private bool _hasJournalInfo;
        // the entry is hidden (CallVisibility); kept as a bool so that the entry's logic loads without the WPF assemblies
        private bool _isHidden;
        private SearchResultLdapEntry _ldapResult;
        private BusyStateTransferTarget _stateTransferTarget = BusyStateTransferTarget.Available;
        private TimeSpan _timeDuration;
        private DateTime _timeStamp;

        public CallEntry(ICall call, string _from, string _for, string _info, int _callstate, bool _isDiverted, int _listIndex)
        {
            this._from = _from;
            this._for = _for;
            this._info = _info;
            // Only the low four bits are the ICallState, so hold and direction bits are dropped;
            // the hold bit is read separately below. Assigning through the property also seeds
            // highestCallState.
            this.CallState = _callstate & 0xf;
            this._isDivertedCall = _isDiverted;
            this._listIndex = _listIndex;
            // The base for TimeDuration and MillisecondsSinceCreation; nothing in the class resets
            // it, so durations count from when the entry was created.
            this._timeStamp = DateTime.Now;

            // With a null call, the handle, conference id, numbers and hold flag keep their
            // defaults (0, null, false).
            if (call != null)
            {
                call_handle = call.handle;
                confID = call.confId;
                _e164 = call.e164;
                _h323 = call.h323;
                _isAnonymous = call.isAnonymous;
                _isOnHold = (call.state & HoldBit) != 0;
            }
        }

        #region display

        // "e164:h323", or the one that is given
        internal static string PartyDisplay(string e164, string h323)
        {
            // Examples: ("123", "bob") gives "123:bob", ("", "bob") gives "bob", and ("123", null)
            // gives "123"; if both are empty, h323 is returned as it is.
            if (string.IsNullOrEmpty(e164)) return h323;
            if (string.IsNullOrEmpty(h323)) return e164;
            return e164 + ":" + h323;
        }

        /// <summary>
        /// The two parties of a call: this side (the user the call belongs to) and the peer, and the display text.
        /// </summary>
        public static void Display(ICall call, ref string caller, ref string callee, ref string display)
        {
            // The this_ fields describe the user the call belongs to; the plain fields describe
            // the peer.
            string thisSide = PartyDisplay(call.this_e164, call.this_h323);
            string peer = PartyDisplay(call.e164, call.h323);

            // Each ref text is overwritten only when there is something to show, so a caller's
            // defaults, such as the "" in BFEntryToolTipViewModel.UpdateCalls, survive empty
            // parts.
            if (!string.IsNullOrEmpty(thisSide)) caller = thisSide;
            if (!string.IsNullOrEmpty(peer)) callee = peer;
            if (!string.IsNullOrEmpty(call.display)) display = call.display;
        }

        /// <summary>
        /// An incoming call of the operator: who calls (from), for whom (the operator, or the diverting user), the display.
        /// newCall: the call still rings; diverted: the call reached the operator by a diversion.
        /// </summary>
        public static void Display(ICall call, ref string from, ref string forWho, ref string info, out bool newCall, out bool diverted, string mainE164, string mainH323)
        {
            // States are compared by number, so every state up to and including ALERT counts as
            // still ringing.
            int state = call.state & 0xf;
            newCall = state <= (int)ICallState.ALERT;
            diverted = call.is_divertedByLeg2() || call.is_divertedByLeg1();

            string peer = PartyDisplay(call.e164, call.h323);
            // The number of an anonymous caller is not shown even when the PBX sends one; from
            // then keeps the caller's value.
            if (!call.isAnonymous && !string.IsNullOrEmpty(peer)) from = peer;

            // Starts from the operator's own number, e.g. "100" and "operator" give
            // "100:operator"; a diversion below may replace it.
            string main = PartyDisplay(mainE164, mainH323);
            if (!string.IsNullOrEmpty(main)) forWho = main;
            if (diverted)
            {
                // A leg 2 diversion takes priority and uses its original called party; otherwise
                // leg 1's party is used. If that party is empty, forWho keeps the main number.
                string orig = call.is_divertedByLeg2() ? PartyDisplay(call.leg2orig_e164, call.leg2orig_h323) : PartyDisplay(call.leg1_e164, call.leg1_h323);
                if (!string.IsNullOrEmpty(orig)) forWho = orig;
            }

            if (!string.IsNullOrEmpty(call.display)) info = call.display;
        }

        #endregion

        #region properties

        public int CallHandle { get { return call_handle; } }

        // the handle a disconnected call is cleared with
        public int CallHandleForDisc { get { return call_handle; } }

        public int CallState
        {
            get { return _callState; }
            set
            {
                _callState = value;
                // the highest state the call reached before it was disconnected; a parked call was connected
                int reached = (value == (int)ICallState.PARKED) ? (int)ICallState.CONNECT : value;
                // States above CONNECT are not recorded and PARKED counts as CONNECT. So ALERT,
                // then CONNECT, then any later state leaves highestCallState at CONNECT.
                if (reached <= (int)ICallState.CONNECT && reached > highestCallState) highestCallState = reached;
                NotifyPropertyChanged("CallState");
            }
        }

        public int Cause
        {
            get { return _cause; }
            set { _cause = value; NotifyPropertyChanged("Cause"); }
        }

        public int ListIndex
        {
            get { return _listIndex; }
            set { _listIndex = value; NotifyPropertyChanged("ListIndex"); }
        }

        public string From
        {
            get { return _from; }
            set { _from = value; NotifyPropertyChanged("From"); }
        }

        public string For
        {
            get { return _for; }
            set { _for = value; NotifyPropertyChanged("For"); }
        }

        public string Info
        {
            get { return _info; }
            set { _info = value; NotifyPropertyChanged("Info"); }
        }

        public string E164 { get { return _e164; } }
        public string H323 { get { return _h323; } }

        public bool IsAnonymous { get { return _isAnonymous; } }

        public bool IsDivertedCall
        {
            get { return _isDivertedCall; }
            set { _isDivertedCall = value; NotifyPropertyChanged("IsDivertedCall"); }
        }

        public bool IsFallBackCall
        {
            get { return _isFallBackCall; }
            set { _isFallBackCall = value; NotifyPropertyChanged("IsFallBackCall"); }
        }

        public bool IsOnHold
        {
            get { return _isOnHold; }
            set { _isOnHold = value; NotifyPropertyChanged("IsOnHold"); }
        }

        // the journal has sub-entries (details) for this call
        public bool HasJournalInfo
        {
            get { return _hasJournalInfo; }
        }

        public Visibility CallVisibility
        {
            // Only Collapsed hides the entry: setting Hidden counts as visible and reads back as
            // Visible.
            get { return _isHidden ? Visibility.Collapsed : Visibility.Visible; }
            set { _isHidden = value == Visibility.Collapsed; NotifyPropertyChanged("CallVisibility"); }
        }

        public SearchResultLdapEntry LdapResult
        {
            get { return _ldapResult; }
            set
            {
                _ldapResult = value;
                NotifyPropertyChanged("LdapResult");
            }
        }

        public BusyStateTransferTarget StateTransferTarget
        {
            get { return _stateTransferTarget; }
            set { _stateTransferTarget = value; NotifyPropertyChanged("StateTransferTarget"); }
        }

        public TimeSpan TimeDuration
        {
            get { return _timeDuration; }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        #endregion

        public virtual bool CanPick()
        {
            return true;
        }

        // called each time the duration is updated
        protected virtual void DurationUpdated()
        {
        }

        // the duration runs until the call is disconnected
        internal void UpdateDuration()
        {
            // Any state numbered DISC_IN or above freezes TimeDuration at its last value, except
            // PARKED, which keeps counting.
            if (_callState >= (int)ICallState.DISC_IN && _callState != (int)ICallState.PARKED) return;
            // Measured from _timeStamp; an entry created 75 seconds ago shows 00:01:15.
            _timeDuration = DateTime.Now - _timeStamp;
            NotifyPropertyChanged("TimeDuration");
            // Lets a subclass react after each refresh; the base does nothing.
            DurationUpdated();
        }

        public long MillisecondsSinceCreation()
        {
            return (long)(DateTime.Now - _timeStamp).TotalMilliseconds;
        }

        public void UpdateCall(ICall call)
        {
            // Runs before the new state is stored, so a call that is now disconnecting gets one
            // last duration update under its previous state.
            UpdateDuration();
            // The same masking as in the constructor; the hold bit goes to IsOnHold on the next
            // line.
            CallState = call.state & 0xf;
            IsOnHold = (call.state & HoldBit) != 0;
            Cause = call.cause;
            _e164 = call.e164;
            _h323 = call.h323;
            _isAnonymous = call.isAnonymous;
            if (confID == null) confID = call.confId;
        }

        public void Set_HasJournalInfo(JournalControl journal)
        {
            // With no journal, or no journal entry for confID, there is no info. The change is
            // raised only when the flag actually flips.
            JournalEntry journalEntry = (journal != null) ? journal.JournalEntryLookupByConfID(confID) : null;
            bool hasInfo = journalEntry != null && journalEntry.HasSubEntries;
            if (hasInfo != _hasJournalInfo)
            {
                _hasJournalInfo = hasInfo;
                NotifyPropertyChanged("HasJournalInfo");
            }
        }

        // keeps an event for the journal entry that the call does not have yet
        internal void AddDispatchEvent(CallDispatchEvent cde)
        {
            if (dispatchEvents == null) dispatchEvents = new Hashtable();
            // Keyed by event type, so a later event of the same type replaces the one kept before.
            dispatchEvents[cde.e] = cde;
        }

        public void Trace(string context)
        {
            Trace(context, 0);
        }

        public void Trace(string context, int level)
        {
            // Returns before any formatting when tracing to the buffer is off.
            if (!Tracer.traceToBuf) return;
            Tracer.WriteLine("{0}: handle={1} state={2} hold={3} from={4} for={5} info={6} conf={7}",
                context, call_handle, (ICallState)_callState, _isOnHold, _from, _for, _info, confID);
        }

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// The calls of one list; their durations are updated every second while the list holds calls.
    /// </summary>
    public class CallEntries : ObservableCollection<CallEntry>
    {
        /// <summary>
        /// Created by the first AddCall and reused after that.
        /// </summary>
        private DispatcherTimer durationTimer;

        public void AddCall(CallEntry call)
        {
            Add(call);
            if (durationTimer == null)
            {
                durationTimer = new DispatcherTimer();
                durationTimer.Interval = TimeSpan.FromSeconds(1);
                durationTimer.Tick += DurationTimer_Tick;
            }
            // The timer keeps running for as long as the list holds at least one call.
            durationTimer.Start();
        }

        public void RemoveCall(CallEntry call)
        {
            Remove(call);
            // The timer stops only when the last call is gone.
            if (Count == 0 && durationTimer != null) durationTimer.Stop();
        }

        public void ClearCalls()
        {
            Clear();
            if (durationTimer != null) durationTimer.Stop();
        }

        private void DurationTimer_Tick(object sender, EventArgs e)
        {
            // Entries in disconnect states return early from UpdateDuration, so only live and
            // parked calls keep counting.
            foreach (CallEntry call in this)
            {
                call.UpdateDuration();
            }
        }

        public string GetCallCount(string context)
        {
            // For example, "out" with 3 calls gives "out #calls=3".
            return string.Format("{0} #calls={1}", context, Count);
        }

        // the calls of this list for the support file
        public string SwitchboardGetSupportContext(string context)
        {
            StringBuilder sb = new StringBuilder();
            // A header line with the count, e.g. "In: 2", then one indented line per call.
            sb.AppendFormat("{0}: {1}", context, Count).AppendLine();
            foreach (CallEntry call in this)
            {
                sb.AppendFormat("  handle={0} state={1} hold={2} from={3} for={4} info={5} conf={6} duration={7}",
                    call.call_handle, (ICallState)call.CallState, call.IsOnHold, call.From, call.For, call.Info, call.confID, call.TimeDuration).AppendLine();
            }
            return sb.ToString();
        }
    }
}
