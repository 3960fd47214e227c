/*
 * A bindable model of one directory user on a switchboard, where each property setter stores its
 * value and raises PropertyChanged so bound views refresh. An entry is built either as a
 * placeholder from a guid and location (optionally with a name, then marked Removed) or from an
 * IUser. Update copies the user's number, names, location, call state and presence onto the entry,
 * and rebuilds Display only when disp, name or h323 changed. ProxyLost clears live state and marks
 * the entry Removed. GetToolTip and GetBlindTransferDragTip build localized text from the current
 * fields on demand.
 */
using System;
using System.Text;
using System.Windows;
using System.ComponentModel;
using pelvovo.util;

namespace switchboard
{
    public class BFEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string guid;
        public string location;
        private string _number;
        internal string _name;
        internal string h323;
        /// <summary>
        /// Raw display text taken from the user. The shown Display property is derived from it by
        /// SetDisplay and falls back to Name when this is null or empty.
        /// </summary>
        internal string disp;
        private string _display;
        private int _state;
        private int _alert;
        private int _channel;
        private bool _isChannel;
        private bool _isAlert;
        private pelvovo.pbx.IPresenceActivity _presenceActivity;
        private string _presenceNote;
        private bool _hasPresenceActivity;
        private string _presenceToolTip;
        private string _gi;
        public pelvovo.pbx.IGroup[] groups;
        private bool _selected;
        private bool _removed;
        private bool _isLabel = false;
        private bool _hasDiversion = false;
        /// <summary>
        /// cfnr and cfu appear in GetToolTip only while HasDiversion is true, and only when they
        /// are non-empty.
        /// </summary>
        internal string cfnr;
        internal string cfu;

        public string Number { get { return _number; } set { _number = value; this.NotifyPropertyChanged("Number"); } }
        public string Name { get { return _name; } set { _name = value; this.NotifyPropertyChanged("Name"); } }
        public string Display { get { return _display; } set { _display = value; this.NotifyPropertyChanged("Display"); } }

        public int State { get { return _state; } set { _state = value; this.NotifyPropertyChanged("State"); } }
        /// <summary>
        /// The setter also updates isAlert, so one assignment raises two notifications. For
        /// example, Alert = 2 raises Alert and then isAlert with the value true; Alert = 0 sets
        /// isAlert to false.
        /// </summary>
        public int Alert { get { return _alert; } set { _alert = value; this.NotifyPropertyChanged("Alert"); isAlert = value != 0; } }
        /// <summary>
        /// The setter keeps isChannel in step the same way: any nonzero channel makes isChannel
        /// true.
        /// </summary>
        public int Channel { get { return _channel; } set { _channel = value; this.NotifyPropertyChanged("Channel");  isChannel = value != 0; } }
        public bool isChannel { get { return _isChannel; } set { _isChannel = value; this.NotifyPropertyChanged("isChannel"); } }
        public bool isAlert { get { return _isAlert; } set { _isAlert = value; this.NotifyPropertyChanged("isAlert"); } }

        public pelvovo.pbx.IPresenceActivity PresenceActivity { get { return _presenceActivity; } set { _presenceActivity = value; this.NotifyPropertyChanged("PresenceActivity"); } }
        public string PresenceNote { get { return _presenceNote; } set { _presenceNote = value; this.NotifyPropertyChanged("PresenceNote"); } }
        public bool HasPresenceActivity { get { return _hasPresenceActivity; } set { _hasPresenceActivity = value; this.NotifyPropertyChanged("HasPresenceActivity"); } }
        public string PresenceToolTip { get { return _presenceToolTip; } set { _presenceToolTip = value; this.NotifyPropertyChanged("PresenceToolTip"); } }
        public string Gi { get { return _gi; } set { _gi = value; this.NotifyPropertyChanged("Gi"); } }

        public bool Selected { get { return _selected; } set { _selected = value; this.NotifyPropertyChanged("Selected"); } }
        public bool Removed { get { return _removed; } set { _removed = value; this.NotifyPropertyChanged("Removed"); } }
        public bool IsLabel { get { return _isLabel; } set { _isLabel = value; this.NotifyPropertyChanged("IsLabel"); } }
        public bool HasDiversion { get { return _hasDiversion; } set { _hasDiversion = value; this.NotifyPropertyChanged("HasDiversion"); } }
        /// <summary>
        /// A converter shared by all entries that turns a presence activity into localized text for
        /// PresenceToolTip.
        /// </summary>
        private static EnumToLocalizedStringConverter s_converterPresence = new EnumToLocalizedStringConverter();

        /// <summary>
        /// Placeholder entry with presence set to unknown. Number, Name and Display stay null until
        /// Update runs.
        /// </summary>
        public BFEntry(string guid, string location)
        {
            this.guid = guid;
            this.location = location;
            this.PresenceActivity = pelvovo.pbx.IPresenceActivity.unknown;
        }

        /// <summary>
        /// groups are copied only here, because Update does not refresh them. location starts as
        /// user.loc, but Update then replaces it with proxyLocation whenever the two differ.
        /// </summary>
        public BFEntry(pelvovo.pbx.IUser user, string proxyLocation)
        {
            this.guid = user.guid;
            this.location = user.loc;
            this.groups = user.groups;
            this.Update(user, proxyLocation);
        }

        /// <summary>
        /// Entry for a user known only by name, marked Removed. Because disp is null, SetDisplay
        /// shows the name.
        /// </summary>
        public BFEntry(string guid, string location, string name)
        {
            this.guid = guid;
            this.location = location;
            this.Name = name;
            this.PresenceActivity = pelvovo.pbx.IPresenceActivity.unknown;
            this.Removed = true;
            this.SetToolTip();
            this.SetDisplay();
        }

        /// <summary>
        /// string.Compare treats two nulls as equal and null versus text as different, so unchanged
        /// identity fields raise no notifications and no display rebuild.
        /// </summary>
        public void Update(pelvovo.pbx.IUser user, string proxyLocation)
        {
            bool bUpdateDisplay = false;

            if (string.Compare(this.Number, user.e164) != 0)
            {
                this.Number = user.e164;
                this.SetToolTip();
            }
            if (string.Compare(this.disp, user.disp) != 0)
            {
                this.disp = user.disp;
                bUpdateDisplay = true;
            }
            if (string.Compare(this.Name, user.name) != 0)
            {
                this.Name = user.name;
                this.SetToolTip();
                bUpdateDisplay = true;
            }
            if (string.Compare(this.h323, user.h323) != 0)
            {
                this.h323 = user.h323;
                bUpdateDisplay = true;
            }
            if (string.Compare(this.location, proxyLocation) != 0)
            {
                this.location = proxyLocation;
                this.SetToolTip();
            }
            // Display is recomputed once, even if disp, name and h323 all changed together.
            if (bUpdateDisplay)
            {
                this.SetDisplay();
            }
            // Call state and presence are assigned on every Update, so their change notifications
            // fire even when the values are the same.
            this.Channel = user.channel;
            this.Alert = user.alert;
            this.State = user.state;
            this.HasPresenceActivity = user.presence.hasPresenceActivity;
            // Without a presence activity, the stored activity is forced to unknown whatever value
            // the user carries.
            this.PresenceActivity = user.presence.hasPresenceActivity ? user.presence.presenceActivity : pelvovo.pbx.IPresenceActivity.unknown;
            this.PresenceNote = user.presence.note;
            if (this._hasPresenceActivity)
            {
                // Two-line tooltip: the localized activity name, then the note, with a null note
                // shown as an empty line.
                this.PresenceToolTip = string.Format("{0}\r\n{1}", (s_converterPresence.Convert(this._presenceActivity, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string), this._presenceNote ?? "");
            }
            else
            {
                this.PresenceToolTip = null;
            }
            // When userCfg is null, the previous Gi value is kept.
            if (user.userCfg != null)
            {
                this.Gi = user.userCfg.gi;
            }
        }

        private void SetToolTip()
        {
        }

        /// <summary>
        /// Later checks override earlier ones, so the priority is Removed, then alert, then
        /// channel, then registration state. For example, State 1 with isChannel and isAlert both
        /// true shows the alert text. A State other than 0 or 1 with no flags set adds no status
        /// line.
        /// </summary>
        internal object GetToolTip()
        {
            string sToolTip = string.Format("Name:\t\t{0}\r\nLoc:\t\t{1}", this.Name, this.location);
            string status = null;

            switch (this.State)
            {
                case 1:
                    status = pelvovo.util.ResMan.GetString("strObjectStateRegistered");
                    break;
                case 0:
                    status = pelvovo.util.ResMan.GetString("strObjectStateUnregistered");
                    break;
            }
            if (this.isChannel)
            {
                status = pelvovo.util.ResMan.GetString("strObjectStateActive");
            }
            if (this.isAlert)
            {
                status = pelvovo.util.ResMan.GetString("strObjectStateAlert");
            }
            if (this.Removed)
            {
                status = pelvovo.util.ResMan.GetString("strObjectStateUnknown");
            }
            if (!string.IsNullOrEmpty(status))
            {
                sToolTip += string.Format("\r\n{0}:\t{1}", pelvovo.util.ResMan.GetString("strTipUserStatus"), status);
            }
            if (this.HasDiversion)
            {
                if (!string.IsNullOrEmpty(this.cfu))
                {
                    sToolTip += string.Format("\r\nCFU:\t\t{0}", this.cfu);
                }
                if (!string.IsNullOrEmpty(this.cfnr))
                {
                    sToolTip += string.Format("\r\nCFNR:\t\t{0}", this.cfnr);
                }
            }
            return sToolTip;
        }

        /// <summary>
        /// For example, disp "" with Name "Reception" gives a Display of "Reception".
        /// </summary>
        private void SetDisplay()
        {
            if (!string.IsNullOrEmpty(this.disp))
            {
                this.Display = this.disp;
            }
            else
            {
                this.Display = this.Name;
            }
        }

        /// <summary>
        /// Setting Alert and Channel to 0 also clears isAlert and isChannel through their setters.
        /// </summary>
        internal void ProxyLost()
        {
            this.PresenceActivity = pelvovo.pbx.IPresenceActivity.unknown;
            this.State = 0;
            this.Alert = 0;
            this.Channel = 0;
            // The check avoids raising a second Removed notification for an entry that is already
            // removed.
            if (!this.Removed)
            {
                this.Removed = true;
            }
        }

        /// <summary>
        /// Builds the localized blind-transfer text, then appends ". Destination:", a line break
        /// and the entry's Name.
        /// </summary>
        internal string GetBlindTransferDragTip()
        {
            string tipChp = pelvovo.util.ResMan.GetString("strTipDragBlindTransfer");
            tipChp += string.Format(". {0}:\r\n{1}", pelvovo.util.ResMan.GetString("strDestination"), this.Name);
            return tipChp;
        }

        /// <summary>
        /// The event is raised only when something subscribes. With no subscribers, the change is
        /// stored silently.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
