/*
 * Represents one user found by a PBX search as a bindable object whose setters raise
 * PropertyChanged. The setters also keep derived flags such as HasDepartment, HasEmail, HasCFU,
 * HasNote, isAlert and isChannel in step. The constructor fills the object from search data and
 * takes a department out of the name and display through the PBX. Update refreshes it only while
 * guid and handle still match. UpdateCalls rebuilds or merges the call list by conference id,
 * GuiAsyncQueryDiversionResult fills the CFU and CFNR destinations, and the reverse-lookup results
 * attach display text or LDAP data to the matching call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using pelvovo.pbx;
using pelvovo.ldap;

namespace switchboard
{
    public class SearchResultPbxEntry : DependencyObject, INotifyPropertyChanged
    {
        #region "properties"
        /// <summary>
        /// CFU and CFNR are dependency properties; all other values live in plain fields that
        /// notify through PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CFUProperty =
            DependencyProperty.Register("CFU", typeof(string), typeof(SearchResultPbxEntry), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CFNRProperty =
            DependencyProperty.Register("CFNR", typeof(string), typeof(SearchResultPbxEntry), new UIPropertyMetadata(null));

        private int _handle;
        public int Handle
        {
            get { return _handle; }
            set
            {
                // Raises no change event; the handle serves as a key that Update compares against.
                this._handle = value;
            }
        }

        internal ulong searchContext;

        public string Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                NotifyPropertyChanged("Guid");
            }
        }
        /// <summary>
        /// Update compares an incoming guid with this field by string value, and two nulls count as
        /// equal.
        /// </summary>
        public string _guid;

        public string Name
        {
            get { return _name; }
            set {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
        private string _name;

        public string Disp
        {
            get { return _disp; }
            set
            {
                _disp = value;
                NotifyPropertyChanged("Disp");
            }
        }
        private string _disp;

        /// <summary>
        /// The constructor and Update set this to Disp when Disp is non-empty and to Name
        /// otherwise; setting Name or Disp alone leaves it unchanged.
        /// </summary>
        public string NameOrDisp
        {
            get { return _nameOrDisp; }
            set
            {
                _nameOrDisp = value;
                NotifyPropertyChanged("NameOrDisp");
            }
        }
        private string _nameOrDisp;

        public string Department
        {
            get { return _department; }
            set
            {
                _department = value;
                NotifyPropertyChanged("Department");
                // Derived on every set: null or "" gives false, and any other text gives true.
                HasDepartment = !string.IsNullOrEmpty(_department);
            }
        }
        private string _department;

        public bool HasDepartment
        {
            get { return _hasDepartment; }
            set
            {
                _hasDepartment = value;
                NotifyPropertyChanged("HasDepartment");
            }
        }
        private bool _hasDepartment;

        public int State
        {
            get { return _state; }
            set
            {
                _state = value;
                NotifyPropertyChanged("State");
            }
        }
        private int _state;
        
        public int Alert
        {
            get { return _alert; }
            set
            {
                _alert = value;
                NotifyPropertyChanged("Alert");
                // Any non-zero alert, for example 2 or -1, sets isAlert to true, and only 0 sets
                // it to false.
                isAlert = value != 0 ? true : false;
            }
        }
        private int _alert;

        public int Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                NotifyPropertyChanged("Channel");
                // Same rule as Alert: only 0 gives false.
                isChannel = value != 0 ? true : false;
            }
        }
        private int _channel;

        public string E164
        {
            get { return _e164; }
            set
            {
                _e164 = value;
                NotifyPropertyChanged("E164");
            }
        }
        private string _e164;

        public string H323
        {
            get { return _h323; }
            set
            {
                _h323 = value;
                NotifyPropertyChanged("H323");
            }
        }
        private string _h323;

        public string Email
        {
            get { return _email; }
            set
            {
                // Case-insensitive comparison: changing "A@x" to "a@x" is ignored and the old
                // casing stays, and null to null returns early as well.
                if (string.Compare(_email, value, true) == 0)
                {
                    return;
                }
                _email = value;
                // Needs only an '@' somewhere in the text; the address itself raises no
                // PropertyChanged, and only HasEmail does.
                HasEmail = !string.IsNullOrEmpty(_email) && _email.Contains("@");
            }
        }
        public string _email;

        public string Loc
        {
            get { return _loc; }
            set
            {
                _loc = value;
                NotifyPropertyChanged("Loc");
            }
        }
        private string _loc;

        public string Node
        {
            get { return _node; }
            set
            {
                _node = value;
                NotifyPropertyChanged("Node");
            }
        }
        private string _node;

        public string Nodenum
        {
            get { return _nodenum; }
            set
            {
                _nodenum = value;
                NotifyPropertyChanged("Nodenum");
            }
        }
        private string _nodenum;

        /// <summary>
        /// Derived from Alert, so setting it directly does not change Alert.
        /// </summary>
        public bool isAlert
        {
            get { return _isAlert; }
            set
            {
                _isAlert = value;
                NotifyPropertyChanged("isAlert");
            }
        }
        private bool _isAlert;

        public bool isChannel
        {
            get { return _isChannel; }
            set
            {
                _isChannel = value;
                NotifyPropertyChanged("isChannel");
            }
        }
        private bool _isChannel;

        public CallsResultEntries Calls
        {
            get { return _calls; }
            set
            {
                _calls = value;
                NotifyPropertyChanged("Calls");
            }
        }
        private CallsResultEntries _calls;

        public GroupEntries GroupList
        {
            get { return _groupList; }
            set
            {
                _groupList = value;
                NotifyPropertyChanged("GroupList");
            }
        }
        private GroupEntries _groupList;

        public string Gi
        {
            get { return _gi; }
            set
            {
                _gi = value;
                NotifyPropertyChanged("Gi");
            }
        }
        private string _gi;

        public bool SearchResDetailsSendMessageVisible
        {
            get { return _searchResDetailsSendMessageVisible; }
            set
            {
                _searchResDetailsSendMessageVisible = value;
                NotifyPropertyChanged("SearchResDetailsSendMessageVisible");
            }
        }
        private bool _searchResDetailsSendMessageVisible;

        public IPresenceActivity PresenceActivity
        {
            get { return _presenceActivity; }
            set
            {
                _presenceActivity = value;
                NotifyPropertyChanged("PresenceActivity");
            }
        }
        private IPresenceActivity _presenceActivity;
        

        public bool HasPresenceActivity
        {
            get { return _hasPresenceActivity; }
            set
            {
                _hasPresenceActivity = value;
                NotifyPropertyChanged("HasPresenceActivity");
            }
        }
        private bool _hasPresenceActivity;

        public bool HasGroupList
        {
            get { return _hasGroupList; }
            set
            {
                _hasGroupList = value;
                NotifyPropertyChanged("HasGroupList");
            }
        }
        private bool _hasGroupList;

        public bool HasEmail
        {
            get { return _hasEmail; }
            set
            {
                _hasEmail = value;
                NotifyPropertyChanged("HasEmail");
            }
        }
        private bool _hasEmail;

        public string PresenceStatus
        {
            get { return _presenceStatus; }
            set
            {
                _presenceStatus = value;
                NotifyPropertyChanged("PresenceStatus");
            }
        }
        private string _presenceStatus;

        public string PresenceNote
        {
            get { return _presenceNote; }
            set
            {
                _presenceNote = value;
                NotifyPropertyChanged("PresenceNote");
                // HasNote is reassigned only on a transition between empty and non-empty, so its
                // event fires only then.
                bool has = _presenceNote != null && _presenceNote.Length > 0;
                if (has != HasNote)
                {
                    HasNote = has;
                }
            }
        }
        private string _presenceNote;

        public bool IsNoteInEdit
        {
            get { return _isNoteInEdit; }
            set
            {
                _isNoteInEdit = value;
                NotifyPropertyChanged("IsNoteInEdit");
            }
        }
        /// <summary>
        /// While this is true, Update leaves PresenceNote and PresenceStatus untouched, so an edit
        /// in progress is not overwritten.
        /// </summary>
        private bool _isNoteInEdit;

        public IUserType UserType
        {
            get { return _userType; }
            set
            {
                _userType = value;
                NotifyPropertyChanged("UserType");
            }
        }
        private IUserType _userType;

        public string CFU
        {
            get { return (string)GetValue(CFUProperty); }
            set
            {
                SetValue(CFUProperty, value);
                NotifyPropertyChanged("CFU");
                // Null or "" gives false, and any non-empty destination gives true; CFNR has no
                // matching flag.
                if (value != null && value.Length > 0)
                {
                    HasCFU = true;
                }
                else
                {
                    HasCFU = false;
                }
            } 
        }

        public string CFNR
        {
            get { return (string)GetValue(CFNRProperty); }
            set
            {
                SetValue(CFNRProperty, value);
                NotifyPropertyChanged("CFNR");
            }
        }

        internal ulong contextGetCalls;
        internal ulong contextGetDiversions;
        internal bool updateDiversions;

        public bool AllowEditCF
        {
            get { return _allowEditCF; }
            set
            {
                _allowEditCF = value;
                NotifyPropertyChanged("AllowEditCF");
            }
        }
        private bool _allowEditCF;

        public bool AllowEditPresence
        {
            get { return _allowEditPresence; }
            set
            {
                _allowEditPresence = value;
                NotifyPropertyChanged("AllowEditPresence");
            }
        }
        private bool _allowEditPresence;
        
        public bool HasCFU
        {
            get { return _hasCFU; }
            set
            {
                _hasCFU = value;
                NotifyPropertyChanged("HasCFU");
            }
        }
        private bool _hasCFU;

        public bool HasNote
        {
            get { return _hasNote; }
            set
            {
                _hasNote = value;
                NotifyPropertyChanged("HasNote");
            }
        }
        private bool _hasNote;

        public bool HasMoreButton
        {
            get { return _hasMoreButton; }
            set
            {
                _hasMoreButton = value;
                NotifyPropertyChanged("HasMoreButton");
            }
        }
        private bool _hasMoreButton;

        public bool HasPrevButton
        {
            get { return _hasPrevButton; }
            set
            {
                _hasPrevButton = value;
                NotifyPropertyChanged("HasPrevButton");
            }
        }
        private bool _hasPrevButton;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }
        private string _message;

        public string MessageCallback
        {
            get { return _messageCallback; }
            set
            {
                _messageCallback = value;
                NotifyPropertyChanged("MessageCallback");
                // A null or empty callback gives false.
                HasMessageCallback = _messageCallback != null && _messageCallback.Length > 0;
            }
        }
        private string _messageCallback;

        public bool HasMessageCallback
        {
            get { return _hasMessageCallback; }
            set
            {
                _hasMessageCallback = value;
                NotifyPropertyChanged("HasMessageCallback");
            }
        }
        private bool _hasMessageCallback;

        public Visibility MessageCallbackVisibility
        {
            get { return _messageCallbackVisibility; }
            set
            {
                _messageCallbackVisibility = value;
                NotifyPropertyChanged("MessageCallbackVisibility");
            }
        }
        private Visibility _messageCallbackVisibility;

        #endregion

        /// <summary>
        /// Scratch list for RemoveOldCallsFromList; it is cleared before and after each use, so it
        /// holds nothing between calls.
        /// </summary>
        private Collection<CallsResultEntry> oldCalls = new Collection<CallsResultEntry>();

        public SearchResultPbxEntry(ISwitchboardApp swApp,
            string email, string _guid, int _handle, string _name, string _disp, int _state, int _alert, int _channel, string _e164, string _h323,
            string _loc, string _node, string _nodenum, bool _hasPresenceActivity, IPresenceActivity _presenceActivity,
            string _presenceStatus, string _presenceNote, IUserType _userType, IGroup[] groups)
        {
            // The email is set through the property so that HasEmail is computed; a null email
            // equals the initial null, so HasEmail keeps its default false.
            this.Email = email;
            this.Guid = _guid;
            this.Handle = _handle;
            // The department is taken first because the call may hand back changed name and
            // display values through ref, and those changed values are the ones stored below.
            this.Department = swApp.pbx.UserGetDepartmentByRegex(_name, _disp, ref _name, ref _disp);
            this.Name = _name;
            this.Disp = _disp;
            if (!string.IsNullOrEmpty(_disp))
            {
                this.NameOrDisp = _disp;
            }
            else
            {
                this.NameOrDisp = _name;
            }
            this.State = _state;
            this.Alert = _alert;
            this.Channel = _channel;
            this.E164 = _e164;
            this.H323 = _h323;
            this.Loc = _loc;
            this.Node = _node;
            this.Nodenum = _nodenum;
            this.HasPresenceActivity = _hasPresenceActivity;
            // Without the presence flag the activity is forced to unknown, whatever value was
            // passed in.
            this.PresenceActivity = _hasPresenceActivity ? _presenceActivity : IPresenceActivity.unknown;
            this.PresenceNote = _presenceNote;
            this.UserType = _userType;
            // Backing fields are written directly and raise no events; false and null match a new
            // entry with no forwarding and no message.
            this._hasCFU = false;
            this._message = null;
            this._messageCallback = null;
            this._hasMessageCallback = false;
            // The message callback is shown only when the app reports version 800 or higher: 800
            // gives Visible, and 799 gives Collapsed.
            this._messageCallbackVisibility = swApp.version >= 800 ? Visibility.Visible : Visibility.Collapsed;

            // A null or empty group array leaves GroupList null.
            if (groups != null && groups.Length > 0)
            {
                this.GroupList = new GroupEntries(groups);
            }
            // False for both a null and an empty list.
            HasGroupList = GroupList != null && GroupList.Count > 0;
        }

        public void Update(ISwitchboardApp swApp, string _guid, int _handle, string email,
            string _name, string _disp, int _state, int _alert, int _channel, string _e164, string _h323,
            string _loc, string _node, string _nodenum, bool _hasPresenceActivity, IPresenceActivity _presenceActivity,
            string _presenceStatus, string _presenceNote)
        {
            // if we do not have the same _handle or guid are not equal then end
            if (_guid != this._guid)
            {
                // A result for another user is ignored entirely, and nothing below runs.
                return;
            }
            if (_handle != this._handle)
            {
                // Both guid and handle must match before any field is refreshed.
                return;
            }
            // As in the constructor, the department is taken before name and display because the
            // call may change them through ref.
            this.Department = swApp.pbx.UserGetDepartmentByRegex(_name, _disp, ref _name, ref _disp);
            this.Email = email;
            this.Name = _name;
            this.Disp = _disp;
            if (!string.IsNullOrEmpty(_disp))
            {
                this.NameOrDisp = _disp;
            }
            else
            {
                this.NameOrDisp = _name;
            }
            this.State = _state;
            this.Alert = _alert;
            this.Channel = _channel;
            this.E164 = _e164;
            this.H323 = _h323;
            this.Loc = _loc;
            this.Node = _node;
            this.Nodenum = _nodenum;
            // Every refresh hides the send-message details again.
            this.SearchResDetailsSendMessageVisible = false;

            this.HasPresenceActivity = _hasPresenceActivity;
            this.PresenceActivity = _hasPresenceActivity ? _presenceActivity : IPresenceActivity.unknown;
            if (!IsNoteInEdit)
            {
                this.PresenceNote = _presenceNote;
                this.PresenceStatus = _presenceStatus;
            }
        }

        public void UpdateCalls(ICall[] calls)
        {
            if (calls != null && calls.Length > 0)
            {
                // Only the first call decides the mode for the whole array: a null confId on it
                // chooses a full rebuild, and otherwise the list is merged by conference id.
                if (calls[0].confId == null)
                {
                    PreV8_UpdateCalls(calls);
                }
                else
                {
                    V8_UpdateCalls(calls);
                }
            }
            else if (Calls != null)
            {
                // Null or empty input empties the current list and then drops it, so the user
                // shows no calls.
                Calls.Clear();
                Calls = null;
            }
        }

        public void GuiAsyncQueryDiversionResult(IDiversion[] diversions, string gi, string description)
        {
            int numCFU = 0, numCFNR = 0;
            // The loop stops at the first null entry, so any diversions after it are ignored.
            foreach (IDiversion d in diversions)
            {
                if (d == null)
                {
                    break;
                }
                // Types other than CFU and CFNR are skipped.
                switch (d.type)
                {
                    case IDiversionType.CFU:
                        // With several CFU entries, the last one wins.
                        CFU = d.dest;
                        numCFU++;
                        break;
                    case IDiversionType.CFNR:
                        CFNR = d.dest;
                        numCFNR++ ;
                        break;
                }
            }
            // A type with no entry clears its destination; for example, if only CFNR is found, CFU
            // becomes null and HasCFU false.
            if (numCFU == 0)
            {
                CFU = null;
            }
            if (numCFNR == 0)
            {
                CFNR = null;
            }
            // The gi value is stored even when the array held no diversions.
            Gi = gi;
        }

        public void DirectoryReverseLookupForNumberResult(string confId, string display)
        {
            if (Calls != null)
            {
                // The display text goes to the call with this conference id; nothing happens when
                // there are no calls or no such entry.
                CallsResultEntry entry = Calls.GetEntryByConfId(confId);
                if (entry != null)
                {
                    entry.Info = display;
                }
            }
        }

        public void DirectoryReverseLookupForNumberResult(string confId, object _ldap, object ldapContext, object _ldapConfig)
        {
            ILdap ldap = _ldap as ILdap;
            ILdapConfig ldapConfig = _ldapConfig as ILdapConfig;
            // Both LDAP objects must implement the expected interfaces, and calls must exist;
            // otherwise nothing changes.
            if (ldap != null && ldapConfig != null && Calls != null)
            {
                CallsResultEntry entry = Calls.GetEntryByConfId(confId);
                if (entry != null)
                {
                    // The entry's current Info is passed together with the original untyped
                    // objects.
                    entry.LdapResult = new SearchResultLdapEntry(entry.Info, _ldap, _ldapConfig, ldapContext);
                }
            }
        }

        private void PreV8_UpdateCalls(ICall[] calls)
        {
            // Always replaces the list and numbers the calls from 1 in array order; for example,
            // three calls get 1, 2 and 3.
            Calls = new CallsResultEntries();
            int count = 1;
            
            foreach (ICall call in calls)
            {
                bool isDivertedByLeg2 = call.is_divertedByLeg2();
                string dispChg = "";
                string dispName = "";
                // A null display becomes "" before CallEntry.Display fills in the three display
                // strings through ref.
                string dispDisp = call.display != null ? call.display : "";
                CallEntry.Display(call, ref dispChg, ref dispName, ref dispDisp);
                Calls.Add(new CallsResultEntry(count++, dispChg, dispName, call.remark, call.e164, call.this_e164, call.state, isDivertedByLeg2, 0, call.confId));
            }
        }

        private void V8_UpdateCalls(ICall[] calls)
        {
            if (Calls == null)
            {
                // With no list yet there is nothing to merge, so the list is built from scratch.
                PreV8_UpdateCalls(calls);
                return;
            }
            // Stale rows are removed first, so the numbering below counts only the rows that
            // survive.
            RemoveOldCallsFromList(calls);

            // create the calls list
            foreach (ICall call in calls)
            {
                CallsResultEntry entry = Calls.GetEntryByConfId(call.confId);
                bool isDivertedByLeg2 = call.is_divertedByLeg2();
                string dispChg = "";
                string dispName = "";
                string dispDisp = call.display != null ? call.display : "";
                CallEntry.Display(call, ref dispChg, ref dispName, ref dispDisp);
                if (entry != null)
                {
                    // The entry's own Info is passed back instead of a new value, and remark and
                    // the diversion flag are not passed at all.
                    entry.Update(dispChg, dispName, entry.Info, call.e164, call.this_e164, call.state);
                }
                else
                {
                    // A new call is numbered one past the current count; for example, two
                    // surviving rows make the new call number 3.
                    int count = Calls.Count + 1;
                    Calls.Add(new CallsResultEntry(count++, dispChg, dispName, call.remark, call.e164, call.this_e164, call.state, isDivertedByLeg2, 0, call.confId));
                }
            }
        }

        /// <summary>
        /// Returns true when any call in the array has exactly this confId under ordinal
        /// comparison; a null array or an empty confId gives false.
        /// </summary>
        private bool TestCallByConfId(ICall[] calls, string confId)
        {
            if (calls != null && !string.IsNullOrEmpty(confId))
            {
                foreach (ICall c in calls)
                {
                    if (!string.IsNullOrEmpty(c.confId) && confId.Equals(c.confId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void RemoveOldCallsFromList(ICall[] calls)
        {
            // Rows are first gathered here and removed afterwards, so Calls is never changed while
            // it is being enumerated.
            oldCalls.Clear();
            int count = 1;
            foreach (CallsResultEntry c in Calls)
            {
                // A row whose confId is missing from the new array is stale and is queued for
                // removal.
                if (!TestCallByConfId(calls, c.ConfId))
                {
                    oldCalls.Add(c);
                }
                else
                {
                    // Surviving rows are renumbered for alternating rows: if A is kept, B dropped
                    // and C kept, A gets count 1 (PosEven false) and C gets count 2 (true); rows
                    // added later are not renumbered here.
                    c.PosEven = (count++ % 2) == 0;
                }
            }
            foreach (CallsResultEntry t in oldCalls)
            {
                Calls.Remove(t);
            }
            oldCalls.Clear();
        }

        #region "INotifyPropertyChanged Members"
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // Nothing is raised while no handler is attached, as during the constructor before any
            // binding exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
