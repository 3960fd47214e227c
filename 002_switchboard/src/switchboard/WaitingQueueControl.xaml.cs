/*
 * Shows the calls waiting in one PBX waiting queue, lets the operator pick them up or drop
 * incoming calls into the queue, and edits the queue's night switch setting. The PBX layer calls
 * the handler methods to add, update and remove calls, and each call is mapped to its list entry
 * through the call's application context, keyed by the view model. After user initialization gives
 * the control a handle and queue config, a two-second timer first queries the night switch state
 * and then pushes any locally changed config. Query results and the operator's own changes are
 * written back to the PBX config and saved to file.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using pelvovo;
using pelvovo.util;
using pelvovo.pbx;
using pelvovo.Com;
using pelvovo.LdapHelper;
using System.Windows.Controls.Primitives;
using System.Xml;


namespace switchboard
{
    public partial class WaitingQueueControl : UserControl,
        ISwitchboardPersistenceHandler, ISwitchboardCallHandler, ISwitchboardWQHandler, IDragHelper, IDropHelper
    {
        object _dropContext;
        public object dropContext
        {
            get { return _dropContext; }
            set { _dropContext = value; }
        }

        WaitingQueueControlViewModel viewModel;
        WqConfig wqConfig;

        // WqQueryNightSwitch-Requests post frequently via a timer
        DispatcherTimer nightSwitchTimer;
        /// <summary>
        /// Holds which step the next timer tick performs; NightSwitchTimerStart resets it to Query
        /// each time.
        /// </summary>
        SetWQState nightSwitchTimerState;
        /// <summary>
        /// Steps of the night switch timer: Query asks the PBX for the current state, Set pushes a
        /// pending local config, and none stops the timer on its next tick.
        /// </summary>
        public enum SetWQState
        {
            none,
            Query,
            Set
        }

        /// <summary>
        /// The timer is created once and reused, so restarting it (for example from Reconfig) does
        /// not add a second Tick handler.
        /// </summary>
        private void NightSwitchTimerStart()
        {
            if (nightSwitchTimer == null)
            {
                nightSwitchTimer = new DispatcherTimer();
                nightSwitchTimer.Tick += new EventHandler(NightSwitchTimer_Tick);
                nightSwitchTimer.Interval = new TimeSpan(0, 0, 2);
            }

            nightSwitchTimerState = SetWQState.Query;
            nightSwitchTimer.Start();
        }

        private void NightSwitchTimerStop()
        {
            if (nightSwitchTimer != null)
            {
                nightSwitchTimer.Stop();
            }
        }

        /// <summary>
        /// Each start runs a short sequence: the first tick, two seconds after Start, sends the
        /// query, and the next tick stops the timer and may send a set. Any exception is swallowed,
        /// so a failed PBX call leaves the timer in its current state.
        /// </summary>
        private void NightSwitchTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                switch (nightSwitchTimerState)
                {
                    case SetWQState.Query:
                        // The bool state is cleared before the query so the reply delivered to
                        // SwitchboardQueryNightSwitchResult fills it in fresh.
                        viewModel.WQConfigModel.CurrentBoolState = 0;
                        swApp.pbx.WqQueryNightSwitchAsync(wqConfig.wqName, true, null);
                        nightSwitchTimerState = SetWQState.Set;
                        break;

                    case SetWQState.Set:
                        NightSwitchTimerStop();
                        WqConfig[] configList = swApp.pbx.ConfigGetWqConfig();
                        // A set is sent only when a config exists and swApp.dirtyCfgWQ1 marks a
                        // pending local change; only the first config in the list is used.
                        if (configList != null
                            && swApp.dirtyCfgWQ1 == true)
                        {
                            wqConfig = configList[0];
                            wqConfig.Trace("WqSetNightSwitchAsync");
                            this.swApp.pbx.WqSetNightSwitchAsync(wqConfig, null);
                            nightSwitchTimerState = SetWQState.none;
                        }
                        // The dirty flag is cleared even when nothing was sent, so a pending
                        // change is dropped if no config could be read.
                        swApp.dirtyCfgWQ1 = false;
                        break;

                    default:
                        NightSwitchTimerStop();
                        break;
                }
            }
            catch
            {
            }
        }


        #region Backlink to window1 and CodeBehind necessities

        /// <summary>
        /// Stays null unless the main window is a Window1 at construction time.
        /// </summary>
        internal ISwitchboardApp swApp;

        ListView listView1;

        /// <summary>
        /// Handle from a successful WQ user initialization; zero means not initialized or stopped,
        /// and Reconfig only restarts the night switch timer when it is positive.
        /// </summary>
        public int user_handle;

        /// <summary>
        /// Name of the queue user; calls dropped onto this control are redirected to it.
        /// </summary>
        internal string wqUser;

        public WaitingQueueControl(string persistenceInfoName, string wqUser)
        {   
            InitializeComponent();
            _persistenceInfoName = persistenceInfoName;
            this.wqUser = wqUser;
            
            Startup();
        }

        /// <summary>
        /// The view model must exist before SetToggleViewButtonVisibility runs, because that method
        /// writes its visibility into it.
        /// </summary>
        void Startup()
        {
            if (System.Windows.Application.Current.MainWindow != null &&
                System.Windows.Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            viewModel = new WaitingQueueControlViewModel();
            this.DataContext = viewModel;

            this.SetToggleViewButtonVisibility();
        }

        public string tabText
        {
            get { return myTabbedPaneControl.tabText; }
            set { myTabbedPaneControl.tabText = value; }
        }

        #endregion


        #region swApp.SwitchboardWQHandler implementation

        /// <summary>
        /// Set by SwitchboardUpdateCall(ICall) so the LDAP overload can reach the entry that was
        /// just updated.
        /// </summary>
        CallEntry updateEntry;
        /// <summary>
        /// Its prefix before the first '-' serves as the queue index when a query result carries
        /// none.
        /// </summary>
        string _persistenceInfoName;

        public string persistenceInfoName
        {
            get { return _persistenceInfoName; }
            set { _persistenceInfoName = value; }
        }


        /// <summary>
        /// Display fills the From, For and Info texts from the call. The new entry's list index is
        /// the current count plus one, so with three calls shown it gets 4.
        /// </summary>
        public void SwitchboardAddCall(ICall call, SwitchboardCallContext swCallContext)
        {
            string _from = "";
            string _for = "";
            string _info = "";
            CallEntry.Display(call, ref _from, ref _for, ref _info);

            bool _isDiverted = call.is_divertedByLeg2();
            
            WQCallEntry entry = new WQCallEntry(call, _from, _for, _info, call.state, _isDiverted, viewModel.Calls.Count + 1);
            // Stores the entry in the call keyed by the view model; SwitchboardRemoveCall and
            // SwitchboardUpdateCall look it up the same way.
            call.application_context_set(viewModel, entry);
            call.application_context_set("ISwitchboardCallHandler", this);
            entry.Cause = call.cause;

            viewModel.Calls.AddCall(entry);
            if (Tracer.traceToBuf)
                entry.Trace(viewModel.Calls.GetCallCount("wq:add "));

            // A journal LDAP match found by conference id marks the reverse lookup as already
            // triggered.
            entry.LdapResult = swApp.JournalLdapEntryByConfID(entry.confID);
            if (entry.LdapResult != null)
                call.isReverseLookupTriggered = true;

            entry.Set_HasJournalInfo(swApp.journalList);

            // Connected calls are hidden when the queue config turns them off; with no config
            // loaded yet they stay visible.
            if (entry.CallState == (int)ICallState.CONNECT && wqConfig != null &&
                wqConfig.showConnectedCalls == false)
                viewModel.HideWQCall(entry);
        }
        
        public void SwitchboardRemoveCall(ICall call)
        {
            WQCallEntry entry = (WQCallEntry)call.application_context_get_as(viewModel, typeof(WQCallEntry));
            if (Tracer.traceToBuf)
                entry.Trace(viewModel.Calls.GetCallCount(viewModel.Calls.GetCallCount("wq:rem")));
            viewModel.RemoveCall(entry);
        }

        public void SwitchboardUpdateCall(ICall call)
        {
            string _from = "";
            string _for = "";
            // Info starts as the call's display text, which Display may then replace.
            string _info = call.display != null ? call.display : "";

            WQCallEntry entry = (WQCallEntry)call.application_context_get_as(viewModel, typeof(WQCallEntry));
            CallEntry.Display(call, ref _from, ref _for, ref _info);
            // The texts are computed before this check, but an unknown call returns without
            // setting updateEntry, so the LDAP overload then skips its result.
            if (entry == null)
                return;
            updateEntry = entry;
            entry.From = _from;
            entry.For = _for;
            entry.Info = _info;
            entry.UpdateCall(call);

            entry.Set_HasJournalInfo(swApp.journalList);

            if (Tracer.traceToBuf)
                entry.Trace(viewModel.Calls.GetCallCount("wq:upd"));
            if (entry.CallState == (int)ICallState.CONNECT && wqConfig != null &&
                wqConfig.showConnectedCalls == false)
                viewModel.HideWQCall(entry);
        }

        /// <summary>
        /// Only a WQ user initialization addressed to this control, with a positive result, is
        /// taken; other user types and failed results are ignored.
        /// </summary>
        public void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context)
        {
            SwAppUserInitializeContext.UserType userType;

            userType = context.userType;

            switch (userType)
            {
                case SwAppUserInitializeContext.UserType.WqUser:

                    if (result > 0 && context.wq == this)
                    {
                        user_handle = result;

                        if (context.wqConfig != null)
                        {
                            wqConfig = context.wqConfig;
                            // The timer is started only when a queue config came with the
                            // initialization, so the first night switch query follows it.
                            NightSwitchTimerStart();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Clears updateEntry first so a stale entry from an earlier update is never given this
        /// LDAP result; the search result is built from the entry's Info text.
        /// </summary>
        public void SwitchboardUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext)
        {
            updateEntry = null;
            SwitchboardUpdateCall(call);
            if (updateEntry != null)
                updateEntry.LdapResult = new SearchResultLdapEntry(updateEntry.Info, ldap, ldapConfig, ldapContext);
            
        }

        public string SwitchboardGetSupportContext()
        {
            return viewModel.Calls.SwitchboardGetSupportContext("wq-calls");
        }

        /// <summary>
        /// A result without an index gets one from the persistence name: with "1-queue" the index
        /// becomes "1".
        /// </summary>
        public void SwitchboardQueryNightSwitchResult(WqConfig wqConfig, object context)
        {
            if (wqConfig.wqIndex == null)
                wqConfig.wqIndex = persistenceInfoName.Split(new char[] { '-' })[0];

            viewModel.WQConfigModel.GuiWqQueryNightSwitchResult(wqConfig, context);
            viewModel.UpdateNightSwitchButtonToolTip();

            // The PBX state is adopted and saved only when it belongs to this queue, no local
            // change is pending, both the queue and its bool were found, and the bool differs from
            // the local one.
            if (this.persistenceInfoName.StartsWith(wqConfig.wqIndex)
                && this.swApp.dirtyCfgWQ1 == false
                && wqConfig.queryResult.isBoolFound
                && wqConfig.queryResult.isWqFound
                && wqConfig.queryResult.hasBoolDifference)
            {
                wqConfig.Trace("WQControl-QueryResult");
                this.viewModel.WQConfigModel.SetWqConfig(wqConfig);
                WriteNewWqConfig(wqConfig);
            }
        }

        #endregion


        public void TryHideWQCallByConfId(string confId)
        {
            viewModel.TryHideWQCallByConfId(confId);
        }

        /// <summary>
        /// Resetting the handle keeps Reconfig from restarting the night switch timer until
        /// initialization completes again.
        /// </summary>
        public void Stop()
        {
            viewModel.Calls.ClearCalls();
            user_handle = 0;
        }

        public void SetDefaultPersistenceInfo()
        {
            viewModel.SetDefaultPersistenceInfo();
        }

        public void WritePersistenceInfo(System.Xml.XmlDocument doc, System.Xml.XmlNode parent)
        {
            viewModel.WritePersistenceInfo(doc, parent, persistenceInfoName);
        }

        public void ReadPersistenceInfo(System.Xml.XmlDocument doc)
        {
            viewModel.ReadPersistenceInfo(doc, persistenceInfoName);
        }

        #region Events WaitingQueueControl GUI handlers

        /// <summary>
        /// Picks up only when the double-clicked row is the selected one, so a click on empty space
        /// or another row does nothing; focus returns to the search box either way.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;
            if (item != null)
                if (item.DataContext == viewModel.SelectedItem)
                    DoubleClickAction();
            swApp.TrySearchSetInputFocus();
        }

        private void Context_Pickup_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            PickupSelected();
            swApp.TrySearchSetInputFocus();
        }

        /// <summary>
        /// Takes the selected entry only when it is a WQCallEntry that can still be picked.
        /// </summary>
        void PickupSelected()
        {
            WQCallEntry entry = viewModel.SelectedItem as WQCallEntry;
            if (entry != null)
                if (entry.CanPick())
                    PbxPickup(entry);
        }

        private void ToggleViewButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            viewModel.ToggleContentView();
        }

        private void ListView1_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Keeps the list view so drag hit testing and the column context can use it.
            listView1 = sender as ListView;
            viewModel.listViewCallsColumnContext.SetListLiew(listView1);
        }

        private void NightSwitchOkButton_Click(object sender, RoutedEventArgs e)
        {

            ApplyNightSwitchConfig();
        }
        private void NightSwitchModeButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyNightSwitchConfig();
        }

        private void RectInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            // Hovering the info mark asks the journal to show details for the call's conference
            // id.
            CallEntry entry = rect != null ? ((Rectangle)sender).DataContext as CallEntry : null;
            if (entry != null)
                SwitchboardCommands.journalCmd.Execute(string.Format(@"PARAM-ShowDetails;guid={0}", entry.confID), swApp.journalList);
        }

        #endregion


        #region Events DragDrop handlers

        private void wq_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragEnter(sender, e);
        }

        private void wq_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragLeave(sender, e);
        }

        private void wq_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragOver(sender, e);
        }

        private void wq_Drop(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.Drop(sender, e);
        }

        CallContextMenu contextMenu = null;

        private void WQCalls_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
            // Built once on first opening and reused; only this control is passed as its handler.
            if (contextMenu == null)
                contextMenu = new CallContextMenu(null, null, null, null, null, null, this);
            CallEntry call = viewModel.SelectedItem as CallEntry;

            // The menu is filled only for a selected call that has not yet reached the connected
            // state.
            if (call != null)
                if (call.CallState < (int)ICallState.CONNECT)
                    contextMenu.Populate_ContextMenu(sender as FrameworkElement, call);
        }

        private void Pickup_Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (Tracer.traceToBuf)
                Tracer.WriteLine("CMD: WQ Pickup");
            PickupSelected();
            swApp.TrySearchSetInputFocus();
        }


        /// <summary>
        /// Returns the list item under the mouse and passes its bound entry out through data; with
        /// an empty list or an error it returns null and data stays null.
        /// </summary>
        public UIElement DragDrop_GetVisual(MouseButtonEventArgs e, ref object data)
        {
            try
            {
                data = null;
                if (viewModel.Calls.Count > 0)
                {
                    UIElement elem = DragDrop.HitTestHelper_FindAncestor(listView1, typeof(ListViewItem), e);
                    ListViewItem item = elem as ListViewItem;
                    data = item != null ? item.DataContext : null;
                    return elem;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only an entry of the exact type ActiveCallInEntry, whose conference is not already
        /// serviced by this queue, is redirected to the queue user; the redirect is also logged in
        /// the journal as a blind transfer.
        /// </summary>
        public void DragDrop_PerformDrop(object data)
        {
            DragDropData dragDropData = data as DragDropData;
            CallEntry entry = dragDropData != null ? dragDropData.data as CallEntry : null;
            if (entry != null &&
                swApp != null && swApp.pbx != null &&
                dragDropData.data.GetType() == typeof(ActiveCallInEntry) &&
                !viewModel.IsConfIdServiced(entry.confID))
            {
                swApp.pbx.PbxRedirectAsync(entry.call_handle, wqUser, null, null);
                swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.BlindTransfer, null, wqUser);
            }
            swApp.TrySearchSetInputFocus();
        }

        /// <summary>
        /// Uses the same type and conference test as DragDrop_PerformDrop so the drag tip matches
        /// what a drop will do.
        /// </summary>
        public bool DragDrop_IsDroppable(object data, ref string dragTip)
        {
            DragDropData dragDropData = data as DragDropData;
            if (dragDropData != null && dragDropData.data != null)
            {
                CallEntry entry = dragDropData.data as CallEntry;
                if (entry != null &&
                    dragDropData.data.GetType() == typeof(ActiveCallInEntry) &&
                    !viewModel.IsConfIdServiced(entry.confID))
                {
                    dragTip = string.Format(ResMan.GetString("strTipDragThrowCallIntoWq"));
                    return true;
                }
            }
            return false;
        }

        #endregion


        #region Methods actually performing Switchboard action

        /// <summary>
        /// The toggle button is shown only when the first PBX queue config has both a queue name
        /// and a night switch divert; without swApp or pbx it stays hidden.
        /// </summary>
        internal void SetToggleViewButtonVisibility()
        {
            Visibility visibility = Visibility.Hidden;

            if (swApp != null && swApp.pbx != null)
            {
                WqConfig[] config = swApp.pbx.ConfigGetWqConfig();
                WqConfig wqConfig = (config != null) ? config[0] : null;

                visibility =
                    (wqConfig != null &&
                    !string.IsNullOrEmpty(wqConfig.wqName) &&
                    !string.IsNullOrEmpty(wqConfig.divNightSwitch)) ?
                    Visibility.Visible :
                    Visibility.Hidden;
            }

            viewModel.ToggleViewButtonVisibility = visibility;
        }

        internal void Reconfig()
        {
            // Switches back to the call list view before the timer is restarted with the current
            // config.
            viewModel.ContentView = WaitingQueueControlViewModel.ContentViews.WQ;
            SetToggleViewButtonVisibility();
            if (user_handle > 0 && wqConfig != null) NightSwitchTimerStart();
        }

        void PbxPickup(WQCallEntry entry)
        {
            entry.PickupToMainUser(swApp);
        }

        /// <summary>
        /// Takes the operator's settings from the view model, saves them to the PBX config and
        /// file, then sends them to the PBX.
        /// </summary>
        void ApplyNightSwitchConfig()
        {
            wqConfig = viewModel.WQConfigModel.GetWqConfig();
            WriteNewWqConfig(wqConfig);
            wqConfig.Trace("ApplyNightSwitchConfig");
            this.swApp.pbx.WqSetNightSwitchAsync(wqConfig, null);
        }

        /// <summary>
        /// Nothing is written without a config, app or PBX; the config is stored as a one-element
        /// list, which the night switch timer reads back as the first element.
        /// </summary>
        private void WriteNewWqConfig(WqConfig wqConfig)
        {
            if (wqConfig == null || this.swApp == null || this.swApp.pbx == null)
                return;

            WqConfig[] configList = new WqConfig[1];
            configList[0] = wqConfig;

            this.swApp.pbx.ConfigSetWqConfig(configList);
            this.swApp.pbx.ConfigWriteToFile();
        }

        void DoubleClickAction()
        {
            WQCallEntry entry = viewModel.SelectedItem as WQCallEntry;
            if (entry != null)
                if (entry.CanPick())
                    PbxPickup(entry);
        }

        #endregion
    }

    /// <summary>
    /// Queue call entry whose pickup goes to the main switchboard user.
    /// </summary>
    public class WQCallEntry : CallEntry
    {
        public WQCallEntry(ICall call, string _from, string _for, string _info, int _callstate,
            bool _isDiverted, int _listIndex)
            : base(call, _from, _for, _info, _callstate, _isDiverted, _listIndex)
        {
        }

        /// <summary>
        /// Together with CanPick the state test allows only states above zero and below connected.
        /// With swApp.wqPickupAsRedirect the call is redirected to the main user's name and H.323
        /// address; otherwise it is picked up by the main user's handle.
        /// </summary>
        public void PickupToMainUser(ISwitchboardApp swApp)
        {
            if (swApp != null &&
                swApp.pbx != null &&
                swApp.mainUser != null &&
                CanPick()
                && 0 < CallState && CallState <= (int)ICallState.CONNECT)
            {
                if (swApp.wqPickupAsRedirect)
                {
                    swApp.pbx.PbxRedirectAsync(call_handle, swApp.mainUser.cn, null, swApp.mainUser.h323);
                }
                else
                {
                    swApp.pbx.PbxPickupAsync(new SwitchboardPickupContext(this), swApp.mainUser.handle, null, call_handle);
                }
            }
        }
        /// <summary>
        /// A queue call can be picked only before it is connected.
        /// </summary>
        public override bool CanPick()
        {
            return CallState < (int)ICallState.CONNECT;
        }
    }
}
