/*
 * Holds the call journal: a JournalEntry for each call, with the call's events as sub-entries, and
 * JournalEntries collections for the master list, filtered views and a call's details. An entry is
 * built from a call, then updated as the call goes on and by the reverse lookup
 * (JournalUpdateEntry); each property set raises PropertyChanged so bound lists refresh.
 * GetDetails lists a clone of the call followed by its events. GetFilteredEntries builds a view
 * that TestFilter_PrependOrRemove keeps in step as calls are added or change.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// An entry of the call journal: a call (with its events as sub-entries), a copy of the call at the head of
    /// its details, or an event of the call (transfer, park, ...).
    /// </summary>
    public class JournalEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// CallEntryClone is made only by GetDetails: a copy with no listeners and no sub-entries
        /// of its own.
        /// </summary>
        public enum JournalEntryType
        {
            CallEntry,
            CallEntryClone,
            EventEntry
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal string journalID;
        internal string guidTargetUser;
        /// <summary>
        /// the call an event or a clone belongs to: set by AddSubEntry and GetDetails, null for a
        /// call itself.
        /// </summary>
        internal JournalEntry parentEntry;
        // the events of a call, in the order they came
        internal OrderedDictionary subEntries;

        /// <summary>
        /// JournalUpdateEntry only raises it, so it keeps the highest state reached.
        /// </summary>
        private int _callState;
        private int _cause;
        private string _e164, _h323, _from, _for, _entryDisplay, _nameDisplay, _e164H323Display;
        private string _leg1E164, _leg1H323, _leg2E164, _leg2H323, _leg2OrigE164, _leg2OrigH323;
        private bool _isAnonymous, _isDivertedCall, _isExternalCall, _isOutbound;
        private CallDispatchEvent.CallDispatchEventType _eventType;
        private JournalEntryType _jeType;
        private SearchResultLdapEntry _ldapResult;
        private TimeSpan _timeDuration;
        private DateTime _timeStamp;

        /// <summary>
        /// callState: the highest state the call reached; info: the call's display, or the event type of an event.
        /// </summary>
        public JournalEntry(JournalControlViewModel viewModel, JournalEntryType type, string journalID, ICall call, int cause,
            string e164, string h323, string from, string forWho, string info, int callState, bool outbound, bool diverted,
            DateTime timeStamp, TimeSpan duration)
        {
            this.journalID = journalID;
            _jeType = type;
            _cause = cause;
            _e164 = e164;
            _h323 = h323;
            _from = from;
            _for = forWho;
            _callState = callState;
            _isOutbound = outbound;
            _isDivertedCall = diverted;
            _timeStamp = timeStamp;
            _timeDuration = duration;
            if (type == JournalEntryType.EventEntry)
            {
                // where info is not a name of the event type, TryParse leaves _eventType at its
                // default, and info is still used as the display below.
                Enum.TryParse(info, out _eventType);
            }
            // without a call the legs stay null and IsExternalCall stays false.
            if (call != null)
            {
                _isExternalCall = call.IsExternalCall;
                SetLegs(call);
            }

            _e164H323Display = GetDisplay_E164ColonH323();
            // the display falls back from info to h323 to the E164:H323 form: info empty and h323
            // "alice" give "alice"; both empty give the party display of e164 and h323.
            _entryDisplay = !string.IsNullOrEmpty(info) ? info : (!string.IsNullOrEmpty(h323) ? h323 : _e164H323Display);
        }

        #region properties

        // the highest state the call reached (IDLE .. CONNECT)
        public int CallState { get { return _callState; } set { _callState = value; Notify(); } }
        internal int highestCallState { get { return _callState; } }
        public int Cause { get { return _cause; } set { _cause = value; Notify(); } }
        public string E164 { get { return _e164; } set { _e164 = value; Notify(); } }
        public string H323 { get { return _h323; } set { _h323 = value; Notify(); } }
        public string From { get { return _from; } set { _from = value; Notify(); } }
        public string For { get { return _for; } set { _for = value; Notify(); } }
        public string EntryDisplay { get { return _entryDisplay; } set { _entryDisplay = value; Notify(); } }
        public string NameDisplay { get { return _nameDisplay; } set { _nameDisplay = value; Notify(); } }
        public string E164H323Display { get { return _e164H323Display; } set { _e164H323Display = value; Notify(); } }
        public string Leg1E164 { get { return _leg1E164; } set { _leg1E164 = value; Notify(); } }
        public string Leg1H323 { get { return _leg1H323; } set { _leg1H323 = value; Notify(); } }
        public string Leg2E164 { get { return _leg2E164; } set { _leg2E164 = value; Notify(); } }
        public string Leg2H323 { get { return _leg2H323; } set { _leg2H323 = value; Notify(); } }
        public string Leg2OrigE164 { get { return _leg2OrigE164; } set { _leg2OrigE164 = value; Notify(); } }
        public string Leg2OrigH323 { get { return _leg2OrigH323; } set { _leg2OrigH323 = value; Notify(); } }
        public bool IsAnonymous { get { return _isAnonymous; } set { _isAnonymous = value; Notify(); } }
        public bool IsDivertedCall { get { return _isDivertedCall; } set { _isDivertedCall = value; Notify(); } }
        public bool IsExternalCall { get { return _isExternalCall; } set { _isExternalCall = value; Notify(); } }
        public bool IsOutbound { get { return _isOutbound; } set { _isOutbound = value; Notify(); } }
        public CallDispatchEvent.CallDispatchEventType EventType { get { return _eventType; } set { _eventType = value; Notify(); } }
        public JournalEntryType JeType { get { return _jeType; } set { _jeType = value; Notify(); } }
        public SearchResultLdapEntry LdapResult { get { return _ldapResult; } set { _ldapResult = value; Notify(); } }
        public TimeSpan TimeDuration { get { return _timeDuration; } set { _timeDuration = value; Notify(); } }
        public DateTime TimeStamp { get { return _timeStamp; } set { _timeStamp = value; Notify(); } }

        public bool HasSubEntries
        {
            // false both before the first AddSubEntry, while subEntries is still null, and when it
            // is empty.
            get { return subEntries != null && subEntries.Count > 0; }
        }

        #endregion

        public string GetDisplay_E164ColonH323()
        {
            return CallEntry.PartyDisplay(E164, H323);
        }

        public void AddSubEntry(JournalEntry entry)
        {
            if (subEntries == null) subEntries = new OrderedDictionary();
            entry.parentEntry = this;
            // the key is the count before the add (0, 1, 2, ...), so keys stay unique and
            // iteration keeps the order the events came in.
            subEntries.Add(subEntries.Count, entry);
            // HasSubEntries has no setter, so its change is announced here; on the first event it
            // turns from false to true.
            Notify("HasSubEntries");
        }

        // the call itself, then its events
        public JournalEntries GetDetails()
        {
            // a call without events has no details: null, not an empty list.
            if (!HasSubEntries) return null;

            JournalEntries details = new JournalEntries();
            // MemberwiseClone copies every field, the PropertyChanged delegate and the subEntries
            // reference too; clearing them keeps the clone from notifying the call's listeners and
            // from reporting sub-entries of its own.
            JournalEntry clone = (JournalEntry)MemberwiseClone();
            clone.PropertyChanged = null;
            clone._jeType = JournalEntryType.CallEntryClone;
            clone.parentEntry = this;
            clone.subEntries = null;
            details.Add(clone);
            foreach (DictionaryEntry d in subEntries)
            {
                // the events themselves go in, not copies, so the details and the call share them.
                details.Add((JournalEntry)d.Value);
            }
            return details;
        }

        public JournalEntry GetLastEvent()
        {
            JournalEntry last = null;
            if (subEntries != null)
            {
                foreach (DictionaryEntry d in subEntries)
                {
                    JournalEntry entry = (JournalEntry)d.Value;
                    // only EventEntry sub-entries count, and the loop keeps the last one met: with
                    // events A, B, C it returns C; null without events.
                    if (entry.JeType == JournalEntryType.EventEntry) last = entry;
                }
            }
            return last;
        }

        public void JournalUpdateEntry(CallEntry entry, ICall call)
        {
            // the state only rises: an entry at CONNECT stays at CONNECT when the call reports a
            // lower highest state; cause, duration and legs are always overwritten. call must not
            // be null here, unlike in the constructor.
            if (entry.highestCallState > CallState) CallState = entry.highestCallState;
            Cause = entry.Cause;
            TimeDuration = entry.TimeDuration;
            IsExternalCall = call.IsExternalCall;
            SetLegs(call);
        }

        // the caller's name found by the reverse lookup
        public void JournalUpdateEntry(SearchResultLdapEntry ldapResult)
        {
            LdapResult = ldapResult;
            // LdapResult is stored even when null; the displays change only when a name was found,
            // so a miss keeps the number display.
            if (ldapResult != null && !string.IsNullOrEmpty(ldapResult.Display))
            {
                NameDisplay = ldapResult.Display;
                EntryDisplay = ldapResult.Display;
            }
        }

        private void SetLegs(ICall call)
        {
            // set through the properties, so each leg raises PropertyChanged.
            Leg1E164 = call.leg1_e164;
            Leg1H323 = call.leg1_h323;
            Leg2E164 = call.leg2_e164;
            Leg2H323 = call.leg2_h323;
            Leg2OrigE164 = call.leg2orig_e164;
            Leg2OrigH323 = call.leg2orig_h323;
        }

        private void Notify([CallerMemberName] string name = null)
        {
            // from a property setter CallerMemberName fills in that property's name; AddSubEntry
            // passes HasSubEntries explicitly.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The journal's calls (the master list, newest first), or a filtered view of them, or the details of a call.
    /// </summary>
    public class JournalEntries : ObservableCollection<JournalEntry>
    {
        public enum JournalFilter
        {
            ShowAll,
            ShowInboundAlert,
            ShowInboundConnect,
            ShowOutbound
        }

        internal bool isMasterCalls;
        /// <summary>
        /// set only by GetFilteredEntries; TestFilter_PrependOrRemove does nothing on any other
        /// list.
        /// </summary>
        internal bool isFilteredCalls;
        private JournalFilter filter;

        internal static bool TestFilter(JournalEntry entry, JournalFilter filter)
        {
            switch (filter)
            {
                case JournalFilter.ShowInboundAlert:
                    // inbound calls below CONNECT count as alerting, at CONNECT or above as
                    // connected; as CallState only rises, an answered call stays connected after
                    // it ends.
                    return !entry.IsOutbound && entry.CallState < (int)ICallState.CONNECT;
                case JournalFilter.ShowInboundConnect:
                    return !entry.IsOutbound && entry.CallState >= (int)ICallState.CONNECT;
                case JournalFilter.ShowOutbound:
                    return entry.IsOutbound;
                // ShowAll lets every entry pass.
                default:
                    return true;
            }
        }

        public void PrependCall(JournalEntry entry)
        {
            // at index 0, so the list stays newest first.
            Insert(0, entry);
        }

        public JournalEntries GetFilteredEntries(JournalFilter journalFilter)
        {
            // ShowAll returns this list itself, not a copy, so the caller then works on the master
            // list, whose isFilteredCalls is false.
            if (journalFilter == JournalFilter.ShowAll) return this;

            JournalEntries filtered = new JournalEntries();
            filtered.isFilteredCalls = true;
            filtered.filter = journalFilter;
            foreach (JournalEntry entry in this)
            {
                // the view holds the same entry objects, in this list's order.
                if (TestFilter(entry, journalFilter)) filtered.Add(entry);
            }
            return filtered;
        }

        // a filtered view takes a new or changed call when it passes the filter, and drops it when it no longer does
        public void TestFilter_PrependOrRemove(JournalEntry entry)
        {
            if (!isFilteredCalls) return;

            bool passes = TestFilter(entry, filter);
            // a new call, and a changed call that now passes, both go to the top, not to their
            // place in the master order.
            if (passes && !Contains(entry)) Insert(0, entry);
            else if (!passes && Contains(entry)) Remove(entry);
        }

        public void ClearByFilter(JournalFilter journalFilter)
        {
            // backwards, so RemoveAt does not shift the entries still to be visited; ShowAll
            // removes all of them.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (TestFilter(this[i], journalFilter)) RemoveAt(i);
            }
        }
    }
}
