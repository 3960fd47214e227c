namespace switchboard
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// CallsResultEntry
    /// </summary>
    public class CallsResultEntry : CallEntry
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="_from"></param>
        /// <param name="_for"></param>
        /// <param name="_info"></param>
        /// <param name="_e164"></param>
        /// <param name="_this_e164"></param>
        /// <param name="_callstate"></param>
        /// <param name="_isDiverted"></param>
        /// <param name="_listIndex"></param>
        /// <param name="_confId"></param>
        public CallsResultEntry(int pos, string _from, string _for, string _info, string _e164, string _this_e164,
            int _callstate, bool _isDiverted, int _listIndex, string _confId)
            : base(null, _from, _for, _info, _callstate, _isDiverted, _listIndex)
        {
            // Only the parity of pos is kept. For example, pos 3 gives false and pos 4 gives true.
            // RemoveOldCallsFromList later renumbers the surviving entries from 1.
            this._posEven = (pos % 2 == 0);
            this._confId = _confId;
            this.e164 = _e164;
            this.this_e164 = _this_e164;
            // A new entry has not yet triggered a remote name lookup.
            this.IsReversLookupTriggered = false;
        }

        /// <summary>
        /// Update displayed fields
        /// </summary>
        /// <param name="_from"></param>
        /// <param name="_for"></param>
        /// <param name="_info"></param>
        /// <param name="_e164"></param>
        /// <param name="_this_e164"></param>
        /// <param name="_callstate"></param>
        public void Update(string _from, string _for, string _info, string _e164, string _this_e164, int _callstate)
        {
            // ConfId and PosEven are left untouched, so the entry keeps its identity and its row
            // parity across updates.
            this.From = _from;
            this.For = _for;
            this.Info = _info;
            this.CallState = _callstate;
            this.e164 = _e164;
            this.this_e164 = _this_e164;
        }

        /// <summary>
        /// PosEven
        /// </summary>
        public bool PosEven
        {
            get
            {
                return this._posEven;
            }
            set
            {
                this._posEven = value;
                this.NotifyPropertyChanged("PosEven");
            }
        }

        /// <summary>
        /// ConfId
        /// </summary>
        public string ConfId
        {
            get
            {
                return this._confId;
            }
            set
            {
                // Unlike PosEven, this setter raises no PropertyChanged, so a binding to ConfId
                // does not refresh.
                this._confId = value;
            }
        }

        internal string e164;
        internal string this_e164;
        public bool IsReversLookupTriggered;    // tell listmanger that this entry did already trigger a remote name lookup

        #region fields
        private bool _posEven;
        private string _confId;
        #endregion fields
    }

    /// <summary>
    /// collection of CallsResultEntry
    /// </summary>
    public class CallsResultEntries : ObservableCollection<CallsResultEntry>
    {
        /// <summary>
        /// constructor
        /// </summary>
        public CallsResultEntries()
            : base()
        {
        }

        /// <summary>
        /// get an entry by ID
        /// </summary>
        /// <param name="confId"></param>
        /// <returns></returns>
        public CallsResultEntry GetEntryByConfId(string confId)
        {
            // A null id matches nothing. An entry whose ConfId is null never matches either,
            // because Equals(null) returns false.
            if(confId == null)
            {
                return null;
            }
            foreach(CallsResultEntry cre in this)
            {
                if(confId.Equals(cre.ConfId))
                {
                    return cre;
                }
            }
            return null;
        }

        /// <summary>
        /// remove old calls from list
        /// </summary>
        /// <param name="calls"></param>
        public void RemoveOldCallsFromList(pelvovo.pbx.ICall[] calls)
        {
            // This works in two passes, collecting first and removing afterwards. Removing from an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            oldCalls.Clear();
            int i = 1;
            // search old calls
            foreach(CallsResultEntry crito in this)
            {
                if (!this.TestCallByConfId(calls, crito.ConfId))
                {
                    this.oldCalls.Add(crito);
                }
                else
                {
                    // Kept entries are renumbered in list order starting at 1. The first kept
                    // entry gets 1 (false), the second gets 2 (true), and so on.
                    crito.PosEven = (i++ % 2 == 0);
                }
            }
            // remove old calls from list
            foreach(CallsResultEntry cre in this.oldCalls)
            {
                base.Remove(cre);
            }
            // Cleared again so the member list holds no references to the removed entries.
            this.oldCalls.Clear();
        }

        private bool TestCallByConfId(pelvovo.pbx.ICall[] calls, string confId)
        {
            // An empty calls array matches nothing, so every entry counts as old and is removed.
            // Both calls and confId must be non-null.
            foreach (pelvovo.pbx.ICall call in calls)
            {
                if (confId.Equals(call.confId))
                {
                    return true;
                }
            }
            return false;
        }

        #region fields
        private Collection<CallsResultEntry> oldCalls = new Collection<CallsResultEntry>();
        #endregion
    }
}
