/*
 * Keeps the configuration dialog's values in one dictionary keyed by property name. Each string
 * and bool property reads and writes that dictionary through Get and Set. Both use the calling
 * property's name as the key, and Set raises PropertyChanged with that name, so a new property
 * needs only the one-line Get/Set pair. The three recording properties go through SetRecording,
 * and GetPhoneRecordingAssignment and SetPhoneRecordingAssignment convert the choice to and from
 * its string form. LoadFlowDocuments fills the help documents on demand.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The values of the configuration dialog (ConfigurationDialogControl reads them from the config and writes them
    /// back), the queue's and the message templates' view models of its tabs, and its inline help.
    /// </summary>
    public class ConfigurationDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store of every Get/Set property. A key is absent until its property is first
        /// set, which is why an unset string reads null and an unset bool reads false.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ConfigurationDialogViewModel()
        {
            viewModelWQConfig = new WqConfigViewModel();
            viewModelMessagesConfig = new MessagesConfigViewModel();
            // Starts with None chosen. Through SetRecording this also sets RecordRecordingChecked
            // and RecordGreetingChecked to false, so all three recording keys exist from the
            // start.
            RecordNoneChecked = true;
        }

        // the queue's tab (WQConfigControl in admin mode) and the messages' tab (MessagesConfigControl)
        public WqConfigViewModel viewModelWQConfig { get; private set; }
        /// <summary>
        /// A second name for the queue view model; both properties return the one instance created
        /// in the constructor.
        /// </summary>
        public WqConfigViewModel WQ1Model { get { return viewModelWQConfig; } }
        public MessagesConfigViewModel viewModelMessagesConfig { get; private set; }

        public string Account { get { return Get<string>(); } set { Set(value); } }
        public string AreaCode { get { return Get<string>(); } set { Set(value); } }
        public string BaseDN { get { return Get<string>(); } set { Set(value); } }
        public string BindUser { get { return Get<string>(); } set { Set(value); } }
        public string ConfigurationMaster { get { return Get<string>(); } set { Set(value); } }
        public string CountryCode { get { return Get<string>(); } set { Set(value); } }
        public string DetailAttrs { get { return Get<string>(); } set { Set(value); } }
        public string DisplayAttrs { get { return Get<string>(); } set { Set(value); } }
        public string DynPBX { get { return Get<string>(); } set { Set(value); } }
        public string Filter { get { return Get<string>(); } set { Set(value); } }
        public string FtTerminatingEqualityCharacter { get { return Get<string>(); } set { Set(value); } }
        public string HwID { get { return Get<string>(); } set { Set(value); } }
        public string NameAttrs { get { return Get<string>(); } set { Set(value); } }
        public string NumberAttrs { get { return Get<string>(); } set { Set(value); } }
        public string Operator { get { return Get<string>(); } set { Set(value); } }
        public string PbxAlarmTimeout { get { return Get<string>(); } set { Set(value); } }
        public string PbxSearchSize { get { return Get<string>(); } set { Set(value); } }
        public string PrefixCol { get { return Get<string>(); } set { Set(value); } }
        public string PrefixITP { get { return Get<string>(); } set { Set(value); } }
        public string PrefixNTP { get { return Get<string>(); } set { Set(value); } }
        public string QueryUser { get { return Get<string>(); } set { Set(value); } }
        public string RecordingDestNumber { get { return Get<string>(); } set { Set(value); } }
        public string Server { get { return Get<string>(); } set { Set(value); } }
        public string StandbyUrl { get { return Get<string>(); } set { Set(value); } }
        public string Subscribers { get { return Get<string>(); } set { Set(value); } }
        public string Url { get { return Get<string>(); } set { Set(value); } }

        public bool AutoFocusOnCallChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool BLFDeactivateChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool ExactSearchChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool FtRemoveDiacriticsChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool FullscreenStartupChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool LdapTLSChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool NoMasterSearchChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool NumberOnlyDialChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool RightCFWriteChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool RightPresenceWriteChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool SpeedyCallDeleteChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool TLSChecked { get { return Get<bool>(); } set { Set(value); } }
        public bool TraceChecked { get { return Get<bool>(); } set { Set(value); } }

        // the phone recording: none, a recording or a greeting, one at a time
        public bool RecordNoneChecked { get { return Get<bool>(); } set { SetRecording(value, PhoneRecordingAssignment.None); } }
        public bool RecordRecordingChecked { get { return Get<bool>(); } set { SetRecording(value, PhoneRecordingAssignment.Recording); } }
        public bool RecordGreetingChecked { get { return Get<bool>(); } set { SetRecording(value, PhoneRecordingAssignment.Greeting); } }

        /// <summary>
        /// Setting one of the three to true clears the other two, but setting one to false clears
        /// only that one, so all three can be false at once. The key is built from the enum
        /// member's name, so None, Recording and Greeting must keep matching the RecordNoneChecked,
        /// RecordRecordingChecked and RecordGreetingChecked property names. Passing the name
        /// explicitly also stops CallerMemberName from supplying "SetRecording".
        /// </summary>
        private void SetRecording(bool value, PhoneRecordingAssignment assignment)
        {
            if (!value)
            {
                Set(false, "Record" + assignment + "Checked");
                return;
            }
            foreach (PhoneRecordingAssignment a in new[] { PhoneRecordingAssignment.None, PhoneRecordingAssignment.Recording, PhoneRecordingAssignment.Greeting })
            {
                Set(a == assignment, "Record" + a + "Checked");
            }
        }

        // recording-selection
        public string GetPhoneRecordingAssignment()
        {
            // Recording wins over Greeting if both are true, and with none true, including all
            // three cleared, the result is None.
            if (RecordRecordingChecked) return PhoneRecordingAssignment.Recording.ToString();
            if (RecordGreetingChecked) return PhoneRecordingAssignment.Greeting.ToString();
            return PhoneRecordingAssignment.None.ToString();
        }

        /// <summary>
        /// Any string other than the names of Recording and Greeting, null included, ends with None
        /// chosen. Example for "Greeting": the first line clears Recording, and the second sets
        /// Greeting and clears the other two. The third computes !false &amp;&amp; !true = false
        /// and clears None again, leaving only Greeting true.
        /// </summary>
        public void SetPhoneRecordingAssignment(string assignment)
        {
            RecordRecordingChecked = assignment == PhoneRecordingAssignment.Recording.ToString();
            RecordGreetingChecked = assignment == PhoneRecordingAssignment.Greeting.ToString();
            RecordNoneChecked = !RecordRecordingChecked && !RecordGreetingChecked;
        }

        #region inline help of the tabs (Inline-Help\config-*.xaml)

        public FlowDocument HelpGeneral { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpWQ { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpLdap { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpLdapLoc { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpRights { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpMessages { get { return Get<FlowDocument>(); } private set { Set(value); } }
        public FlowDocument HelpMisc { get { return Get<FlowDocument>(); } private set { Set(value); } }

        /// <summary>
        /// Loads all seven documents on the first call. The guard checks only HelpGeneral, so later
        /// calls do nothing once it holds a document. Each assignment raises PropertyChanged so the
        /// bound help views pick the documents up.
        /// </summary>
        public void LoadFlowDocuments()
        {
            if (HelpGeneral != null) return;

            HelpGeneral = UtilFileIO.ReadInlineHelpFlowDocument("config-general.xaml", true);
            HelpWQ = UtilFileIO.ReadInlineHelpFlowDocument("config-wq.xaml", true);
            HelpLdap = UtilFileIO.ReadInlineHelpFlowDocument("config-ldap.xaml", true);
            HelpLdapLoc = UtilFileIO.ReadInlineHelpFlowDocument("config-ldaploc.xaml", true);
            HelpRights = UtilFileIO.ReadInlineHelpFlowDocument("config-rights.xaml", true);
            HelpMessages = UtilFileIO.ReadInlineHelpFlowDocument("config-messages.xaml", true);
            HelpMisc = UtilFileIO.ReadInlineHelpFlowDocument("config-misc.xaml", true);
        }

        #endregion

        /// <summary>
        /// The key defaults to the calling property's name. The cast assumes the stored value has
        /// type T, which holds because each key is written only with values of its own property's
        /// type.
        /// </summary>
        private T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the value and notifies even when it equals the old one, so bindings are refreshed
        /// on every assignment.
        /// </summary>
        private void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
