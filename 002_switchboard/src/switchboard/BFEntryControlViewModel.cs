using System.ComponentModel;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// A lamp of the busy lamp field: its user (BFEntry) and the entry template of the layout.
    /// </summary>
    public class BFEntryControlViewModel : INotifyPropertyChanged
    {
        private BFEntry _bfEntry;
        private int _layoutSelector;

        public event PropertyChangedEventHandler PropertyChanged;

        public BFEntryControlViewModel(BFEntryControl parent)
        {
        }

        /// <summary>
        /// Only "BFEntry" is announced on a change. Setting bfEntry goes through this setter too.
        /// </summary>
        public BFEntry BFEntry
        {
            get { return _bfEntry; }
            set { _bfEntry = value; Notify("BFEntry"); }
        }

        // the same entry, as the canvas names it
        public BFEntry bfEntry
        {
            get { return BFEntry; }
            set { BFEntry = value; }
        }

        public int LayoutSelector
        {
            get { return _layoutSelector; }
            set { _layoutSelector = value; Notify("LayoutSelector"); }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The tooltip of a lamp: its user and the user's calls (PbxGetCallsAsync), with the callers' names.
    /// </summary>
    public class BFEntryToolTipViewModel : INotifyPropertyChanged
    {
        private BFEntry _entry;
        private CallsResultEntries _calls;

        public event PropertyChangedEventHandler PropertyChanged;

        public BFEntry Entry
        {
            get { return _entry; }
        }

        // the user's name, location, state and call forwarding, above the calls
        public object EntryToolTip
        {
            // Built anew from the entry's current state on every read; null when there is no
            // entry.
            get { return (_entry != null) ? _entry.GetToolTip() : null; }
        }

        public CallsResultEntries Calls
        {
            get { return _calls; }
            private set { _calls = value; Notify("Calls"); }
        }

        public void SetEntry(BFEntry entry)
        {
            // Calls are dropped only when the entry changes, so setting the same entry again keeps
            // its list.
            if (entry != _entry) ClearCalls();
            _entry = entry;
            Notify("Entry");
            Notify("EntryToolTip");
        }

        public void ClearCalls()
        {
            Calls = null;
        }

        // the calls as the PBX reports them: calls that ended go, new ones come (by conference id where the PBX has one)
        public void UpdateCalls(ICall[] calls)
        {
            if (Calls == null) Calls = new CallsResultEntries();
            // When the first call has no conference id, the list is rebuilt from scratch.
            // Otherwise entries are matched by conference id, and those the PBX no longer reports
            // are removed first.
            if (calls[0].confId == null) Calls.Clear();
            else Calls.RemoveOldCallsFromList(calls);

            foreach (ICall call in calls)
            {
                string from = "", to = "", display = call.display ?? "";
                CallEntry.Display(call, ref from, ref to, ref display);
                CallsResultEntry entry = Calls.GetEntryByConfId(call.confId);
                // An existing entry keeps its Info. A new entry is numbered Count + 1, so with two
                // calls listed the next one gets 3.
                if (entry != null) entry.Update(from, to, entry.Info, call.e164, call.this_e164, call.state);
                else Calls.Add(new CallsResultEntry(Calls.Count + 1, from, to, call.remark, call.e164, call.this_e164, call.state, call.is_divertedByLeg2(), 0, call.confId));
            }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
