/*
 * Holds the application's routed UI commands as static single instances that menus, buttons and
 * command bindings refer to by identity. The static constructor creates each RoutedUICommand once,
 * with SwitchboardCommands as the owner type; most take their display text from ResMan.GetString,
 * the rest a fixed literal. Callers read them through the matching static properties. A command
 * carries no behavior itself: WPF routes Execute and CanExecute from the source's target up the
 * element tree to a matching CommandBinding, and a source whose CanExecute finds no binding stays
 * disabled.
 */
using System.Windows.Input;
using pelvovo.util;

namespace switchboard
{
    public class SwitchboardCommands
    {
        /// <summary>
        /// connect and connectN can be reached only through their properties. Every other command
        /// field is public and writable, so assigning one also changes what its property returns.
        /// </summary>
        private static RoutedUICommand connect;
        private static RoutedUICommand connectN;
        /// <summary>
        /// Each field below stays null until the static constructor has run; reading a field or
        /// property triggers that constructor first, so callers never see null.
        /// </summary>
        public static RoutedUICommand blindTransfer;
        public static RoutedUICommand hangupTransfer;
        public static RoutedUICommand discIncoming;
        public static RoutedUICommand discOutgoing;
        public static RoutedUICommand park;
        public static RoutedUICommand unPark;
        public static RoutedUICommand mute;
        public static RoutedUICommand explicitTransfer;
        public static RoutedUICommand holdRetrieveInOut;
        public static RoutedUICommand pickup;
        public static RoutedUICommand confirmAlarms;
        public static RoutedUICommand confirmWarnings;
        public static RoutedUICommand confirmTrace;
        public static RoutedUICommand sendMessage;
        public static RoutedUICommand restartSession;
        public static RoutedUICommand resetWindow;
        public static RoutedUICommand helpWindow;
        public static RoutedUICommand helpDefault;
        public static RoutedUICommand toggleSearch;
        public static RoutedUICommand toggleBFTab;
        public static RoutedUICommand recordCall;
        public static RoutedUICommand callCompletion;
        public static RoutedUICommand hyperLink;
        public static RoutedUICommand softKey;
        public static RoutedUICommand busyField;
        public static RoutedUICommand searchPBXGroup;
        public static RoutedUICommand searchLDAPAttribute;
        public static RoutedUICommand moveBFEntries;
        public static RoutedUICommand editBFEntries;
        public static RoutedUICommand selectBFEntries;
        public static RoutedUICommand addItem;
        public static RoutedUICommand delItem;
        public static RoutedUICommand sort;
        public static RoutedUICommand bfEntryCmd;
        public static RoutedUICommand journalCmd;
        public static RoutedUICommand selectLayoutCmd;

        /// <summary>
        /// Runs once, before the first use of any static member of this class. The resource strings
        /// are fetched at that moment, and whatever ResMan.GetString returns then stays as the
        /// command text for the rest of the process, even if the culture changes later.
        /// </summary>
        static SwitchboardCommands()
        {
            // The arguments are the display text, the command name and the owner type. A MenuItem
            // bound to the command with no Header of its own shows this text.
            connect = new RoutedUICommand(ResMan.GetString("strButtonConnect"), "connect", typeof(SwitchboardCommands));
            connectN = new RoutedUICommand(ResMan.GetString("strButtonConnectNth"), "connectN", typeof(SwitchboardCommands));
            blindTransfer = new RoutedUICommand(ResMan.GetString("strButtonBlindTransfer"), "blindTransfer", typeof(SwitchboardCommands));
            hangupTransfer = new RoutedUICommand(ResMan.GetString("strButtonHangupTransfer"), "hangupTransfer", typeof(SwitchboardCommands));
            discIncoming = new RoutedUICommand(ResMan.GetString("strButtonDiscIncoming"), "discIncoming", typeof(SwitchboardCommands));
            discOutgoing = new RoutedUICommand(ResMan.GetString("strButtonDiscOutgoing"), "discOutgoing", typeof(SwitchboardCommands));
            park = new RoutedUICommand(ResMan.GetString("strButtonPark"), "park", typeof(SwitchboardCommands));
            unPark = new RoutedUICommand(ResMan.GetString("strButtonUnPark"), "unPark", typeof(SwitchboardCommands));
            mute = new RoutedUICommand(ResMan.GetString("strButtonMute"), "mute", typeof(SwitchboardCommands));
            explicitTransfer = new RoutedUICommand(ResMan.GetString("strButtonExplicitTransfer"), "explicitTransfer", typeof(SwitchboardCommands));
            holdRetrieveInOut = new RoutedUICommand(ResMan.GetString("strButtonHoldRetrieve"), "holdRetrieveInOut", typeof(SwitchboardCommands));
            // pickup, toggleBFTab, hyperLink, softKey and every command from busyField down use a
            // fixed literal instead of a resource, so their Text is not localized. The menu items
            // BFContextMenu builds with these commands set their own headers.
            pickup = new RoutedUICommand("Pickup", "pickup", typeof(SwitchboardCommands));
            confirmAlarms = new RoutedUICommand(ResMan.GetString("strButtonConfirmAlarms"), "confirmAlarms", typeof(SwitchboardCommands));
            confirmWarnings = new RoutedUICommand(ResMan.GetString("strButtonConfirmWarnings"), "confirmWarnings", typeof(SwitchboardCommands));
            confirmTrace = new RoutedUICommand(ResMan.GetString("strButtonConfirmTrace"), "confirmTrace", typeof(SwitchboardCommands));
            sendMessage = new RoutedUICommand(ResMan.GetString("strButtonSendMessage"), "sendMessage", typeof(SwitchboardCommands));
            restartSession = new RoutedUICommand(ResMan.GetString("strButtonRestartSession"), "restartSession", typeof(SwitchboardCommands));
            resetWindow = new RoutedUICommand(ResMan.GetString("strButtonResetWindow"), "resetWindow", typeof(SwitchboardCommands));
            helpWindow = new RoutedUICommand(ResMan.GetString("strButtonHelp"), "helpWindow", typeof(SwitchboardCommands));
            helpDefault = new RoutedUICommand(ResMan.GetString("strButtonHelpDefault"), "helpDefault", typeof(SwitchboardCommands));
            toggleSearch = new RoutedUICommand(ResMan.GetString("strButtonToggleSearch"), "toggleSearch", typeof(SwitchboardCommands));
            toggleBFTab = new RoutedUICommand("ToggleBFTab", "toggleBFTab", typeof(SwitchboardCommands));
            recordCall = new RoutedUICommand(ResMan.GetString("strButtonRecordCall"), "recordCall", typeof(SwitchboardCommands));
            callCompletion = new RoutedUICommand(ResMan.GetString("strButtonCallCompletion"), "callCompletion", typeof(SwitchboardCommands));
            hyperLink = new RoutedUICommand("HyperLink", "hyperLink", typeof(SwitchboardCommands));
            softKey = new RoutedUICommand("SoftKey", "softKey", typeof(SwitchboardCommands));
            busyField = new RoutedUICommand("BusyField", "busyField", typeof(SwitchboardCommands));
            searchPBXGroup = new RoutedUICommand("SearchPBXGroup", "searchPBXGroup", typeof(SwitchboardCommands));
            searchLDAPAttribute = new RoutedUICommand("SearchLDAPAttribute", "searchLDAPAttribut", typeof(SwitchboardCommands));
            moveBFEntries = new RoutedUICommand("MoveBFEntries", "moveBFEntries", typeof(SwitchboardCommands));
            editBFEntries = new RoutedUICommand("EditBFEntries", "editBFEntries", typeof(SwitchboardCommands));
            selectBFEntries = new RoutedUICommand("SelectBFEntries", "selectBFEntries", typeof(SwitchboardCommands));
            addItem = new RoutedUICommand("AddItem", "addItem", typeof(SwitchboardCommands));
            delItem = new RoutedUICommand("DelItem", "delItem", typeof(SwitchboardCommands));
            sort = new RoutedUICommand("Sort", "sort", typeof(SwitchboardCommands));
            // bfEntryCmd is shared by several menu items; handlers tell them apart by the
            // CommandParameter string, such as "PARAM-Call;guid=abc" or "PARAM-Details;guid=abc".
            bfEntryCmd = new RoutedUICommand("BFEntryCmd", "bfEntryCmd", typeof(SwitchboardCommands));
            journalCmd = new RoutedUICommand("JournalCmd", "journalCmd", typeof(SwitchboardCommands));
            // Adding a command takes a field above, a line here and a property below; a
            // CommandBinding somewhere in the element tree is still needed for it to run.
            selectLayoutCmd = new RoutedUICommand("SelectLayoutCmd", "selectLayoutCmd", typeof(SwitchboardCommands));
        }

        /// <summary>
        /// Each property returns the instance created in the static constructor. CommandBinding
        /// matches commands by instance, so a separately created RoutedUICommand with the same name
        /// would not trigger the same handlers.
        /// </summary>
        public static RoutedUICommand Connect { get { return connect; } }
        public static RoutedUICommand ConnectN { get { return connectN; } }
        public static RoutedUICommand BlindTransfer { get { return blindTransfer; } }
        public static RoutedUICommand HangupTransfer { get { return hangupTransfer; } }
        public static RoutedUICommand DiscIncoming { get { return discIncoming; } }
        public static RoutedUICommand DiscOutgoing { get { return discOutgoing; } }
        public static RoutedUICommand Park { get { return park; } }
        public static RoutedUICommand UnPark { get { return unPark; } }
        public static RoutedUICommand Mute { get { return mute; } }
        public static RoutedUICommand ExplicitTransfer { get { return explicitTransfer; } }
        public static RoutedUICommand HoldRetrieveInOut { get { return holdRetrieveInOut; } }
        public static RoutedUICommand Pickup { get { return pickup; } }
        public static RoutedUICommand ConfirmAlarms { get { return confirmAlarms; } }
        public static RoutedUICommand ConfirmWarnings { get { return confirmWarnings; } }
        public static RoutedUICommand ConfirmTrace { get { return confirmTrace; } }
        public static RoutedUICommand SendMessage { get { return sendMessage; } }
        public static RoutedUICommand RestartSession { get { return restartSession; } }
        public static RoutedUICommand ResetWindow { get { return resetWindow; } }
        public static RoutedUICommand HelpWindow { get { return helpWindow; } }
        public static RoutedUICommand HelpDefault { get { return helpDefault; } }
        public static RoutedUICommand ToggleSearch { get { return toggleSearch; } }
        public static RoutedUICommand ToggleBFTab { get { return toggleBFTab; } }
        public static RoutedUICommand RecordCall { get { return recordCall; } }
        public static RoutedUICommand CallCompletion { get { return callCompletion; } }
        public static RoutedUICommand HyperLink { get { return hyperLink; } }
        public static RoutedUICommand SoftKey { get { return softKey; } }
        public static RoutedUICommand BusyField { get { return busyField; } }
        public static RoutedUICommand SearchPBXGroup { get { return searchPBXGroup; } }
        public static RoutedUICommand SearchLDAPAttribute { get { return searchLDAPAttribute; } }
        /// <summary>
        /// MoveBFEntries, EditBFEntries, SelectBFEntries, AddItem, Sort and BFEntryCmd are the
        /// commands BFContextMenu attaches to its items, each with the canvas as CommandTarget.
        /// </summary>
        public static RoutedUICommand MoveBFEntries { get { return moveBFEntries; } }
        public static RoutedUICommand EditBFEntries { get { return editBFEntries; } }
        public static RoutedUICommand SelectBFEntries { get { return selectBFEntries; } }
        public static RoutedUICommand AddItem { get { return addItem; } }
        public static RoutedUICommand DelItem { get { return delItem; } }
        /// <summary>
        /// Sort is sent with "PARAM_DisplayName" or "PARAM_Number", which picks the sort key.
        /// </summary>
        public static RoutedUICommand Sort { get { return sort; } }
        public static RoutedUICommand BFEntryCmd { get { return bfEntryCmd; } }
        public static RoutedUICommand JournalCmd { get { return journalCmd; } }
        public static RoutedUICommand SelectLayoutCmd { get { return selectLayoutCmd; } }
    }
}
