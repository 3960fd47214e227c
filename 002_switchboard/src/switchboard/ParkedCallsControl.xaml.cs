/*
 * Lists the calls parked on the PBX and unparks them on double-click, Space or a shortcut. PBX
 * callbacks add, update and remove ParkedCallEntry items in a CallEntriesViewModel, and each entry
 * is found again through the call's application context keyed by that view model. Active calls
 * dropped onto the list are parked through the PBX. A call parked because its destination was busy
 * is tied to that user in a UserMonitorConsumers table. User updates mark it Busy or Attention,
 * and a one-second timer then moves Attention to Available and blind-transfers Available calls to
 * that user.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using pelvovo.util;
using System.Xml;

namespace switchboard
{
    /// <summary>
    /// Interaction logic for ParkedCallsControl.xaml
    /// </summary>
    public partial class ParkedCallsControl :     System.Windows.Controls.UserControl, 
                                                  ISwitchboardPersistenceHandler,
                                                  ISwitchboardCallHandler,
                                                  IDragHelper, 
                                                  IDropHelper,
                                                  ISwitchBoardUserInfoHandler
    {        
        /// <summary>
        /// Created when the context menu first opens and reused every time after that.
        /// </summary>
        CallContextMenu contextMenu = null;        
        CallEntriesViewModel viewModel = null;        
        UserMonitorConsumers monitors;        
        /// <summary>
        /// Default used when the PBX config has no "pbx-alarm-timeout" value; ReadConfig replaces
        /// it.
        /// </summary>
        internal int alarmTimeout = 120;
        object _dropContext = null;
        string _persistenceInfoName = null;

        // timeout / park control
        internal ISwitchboardApp swApp = null;
        /// <summary>
        /// Set by SwitchboardUpdateCall to the entry it updated, so the LDAP overload can tell
        /// whether the call belongs to this list.
        /// </summary>
        private CallEntry updateEntry = null;
        /// <summary>
        /// Kept in step with entries flagged as timed out and reported to the app on every change.
        /// It never goes below zero.
        /// </summary>
        private int timeoutedCallsCount = 0;     
        /// <summary>
        /// Created lazily by TimerAutoBlindTransfer_Start and then reused. It stops itself on each
        /// tick and is restarted only while calls remain in Attention.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerAutoBlindTransfer = null;

        public ParkedCallsControl(string persistenceInfoName)
        {
            InitializeComponent();           
            _persistenceInfoName = persistenceInfoName;
            Startup();
        }

        public string tabText
        {
            set { myTabbedPaneControl.tabText = value; }
            get { return myTabbedPaneControl.tabText; }
        }

        /// <summary>
        /// Unparks only when the list item found is the one holding the current selection, so the
        /// action always targets the selected call.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListViewItem item = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;
            if (item != null && item.DataContext == viewModel.SelectedItem)
            {
                DoubleClickAction();
            }
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {            
            // Any held modifier leaves the key to other handlers. Only a bare Space acts, and
            // marking it handled keeps the ListView from also processing it.
            if (Keyboard.Modifiers != ModifierKeys.None)
                return;                  
            switch (e.Key)
            {
                case Key.Space: // space => double click
                    DoubleClickAction();
                    e.Handled = true;
                    break;
            }        
        }

        private void park_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragEnter(sender, e);
        }

        private void park_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragLeave(sender, e);
        }

        private void park_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.DragOver(sender, e);
        }

        private void park_Drop(object sender, System.Windows.DragEventArgs e)
        {
            DragDrop.Drop(sender, e);
        }

        private void Call_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Marking the event handled suppresses the default menu. The shared CallContextMenu is
            // then filled for the selected call each time it opens.
            e.Handled = true;
            if (contextMenu == null)
                contextMenu = new CallContextMenu(null, swApp.journalList, null, null, null, swApp as IInputElement, null);
            contextMenu.Populate_ContextMenu(sender as FrameworkElement, viewModel.SelectedItem as CallEntry);
        }        

        private void RectInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            CallEntry entry = r == null ? null : r.DataContext as CallEntry;
            if (entry != null)
            {
                // Hovering over the info rectangle asks the journal to show details for this
                // call's conference id.
                SwitchboardCommands.journalCmd.Execute(string.Format("PARAM-ShowDetails;guid={0}", entry.confID), swApp.journalList);
            }
        }

        private void listView1_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the ListView to the column context once it has loaded.
            viewModel.listViewCallsColumnContext.SetListLiew(listView1);
        }

        #region Properties
        public object dropContext
        {
            get { return _dropContext; }
            set { _dropContext = value; }
        }

        public string persistenceInfoName
        {
            get { return _persistenceInfoName; }
            // The setter discards its value, so the name stays the one passed to the constructor.
            // Persistence reads and writes both use this name.
            set { }
        }
        #endregion        

        #region ISwitchboardCallHandler
        public void SwitchboardAddCall(pelvovo.pbx.ICall call, SwitchboardCallContext swCallContext)
        {
            string caller = "";
            string callee = "";
            string display = "";

            // Display fills caller, callee and display text from the call. The new entry's number
            // is its 1-based position at the end of the list.
            CallEntry.Display(call, ref caller, ref callee, ref display);
            bool diverted = call.is_divertedByLeg2();
            ParkedCallEntry entry = new ParkedCallEntry(this, call, callee, caller, display, call.state, diverted, viewModel.Calls.Count + 1);
            // Storing the entry under the view model lets SwitchboardRemoveCall and
            // SwitchboardUpdateCall find it again from the bare call. The second key records this
            // control as the call's handler.
            call.application_context_set(viewModel, entry);
            call.application_context_set("ISwitchboardCallHandler", this);
            entry.Cause = call.cause;

            if (Tracer.traceToBuf)
                Tracer.WriteLine("ParkCtl: Add: info={0} handle={1}", entry.Info != null ? entry.Info : "", entry.CallHandle);

            viewModel.Calls.AddCall(entry);

            if (Tracer.traceToBuf)
            {                
                entry.Trace(viewModel.Calls.GetCallCount("park:add"), 0);
            }            
            swApp.GuiNotify(pelvovo.pbx.IPbxNotify.ParkedCallsCountChanged, viewModel.Calls.Count.ToString());

            // If the journal's last event for this conference is DestinationBusy, the call was
            // parked while its target was busy. The entry remembers that user and registers with
            // the monitors, so GuiUserDBUpdate sees it when that user changes.
            JournalEntry journalEntry = swApp.JournalEntryLookupByConfID(entry.confID);
            if (journalEntry != null)
            {
                journalEntry = journalEntry.GetLastEvent();
                if (journalEntry != null && journalEntry.EventType == CallDispatchEvent.CallDispatchEventType.DestinationBusy)
                {
                    entry.guidTargetUser = journalEntry.guidTargetUser;
                    monitors.AddCall(entry.guidTargetUser, entry);
                    
                    entry.StateTransferTarget = CallEntry.BusyStateTransferTarget.Busy;
                }               
            }
            // The Park event is added after the busy check, so the lookup above still sees the
            // event that came before the park rather than this one.
            swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.Park);

            // LDAP data already found for this conference in the journal is carried over, so the
            // parked entry shows the same directory details.
            entry.LdapResult = swApp.JournalLdapEntryByConfID(entry.confID);
            swApp.JournalCopyLDAPEntryToCallEntry(entry, call);
            entry.Set_HasJournalInfo(swApp.journalList);
        }

        public void SwitchboardRemoveCall(pelvovo.pbx.ICall call)
        {
            // The cast assumes the call was added here. Its entry is unregistered from the
            // monitors and, if timed out, taken off the timed-out count before removal.
            ParkedCallEntry entry = (ParkedCallEntry)call.application_context_get_as(viewModel, typeof(ParkedCallEntry));

            if (Tracer.traceToBuf)
                Tracer.WriteLine("ParkCtl: Remove: info={0} handle={1}", entry.Info != null ? entry.Info : "", entry.CallHandle);

            monitors.RemoveCall(entry.guidTargetUser, entry);

            if (Tracer.traceToBuf)
            {                
                entry.Trace(viewModel.Calls.GetCallCount("park:rem"), 0);
            }
            if (entry.IsTimeouted) DecrementTimeoutedCallsCount();
            viewModel.RemoveCall(entry);                        
            swApp.GuiNotify(pelvovo.pbx.IPbxNotify.ParkedCallsCountChanged, viewModel.Calls.Count.ToString());
        }       

        public void SwitchboardUpdateCall(pelvovo.pbx.ICall call)
        {            
            string caller = "";
            string callee = "";
            // Starts from the call's own display text, which Display may replace. Calls with no
            // entry in this list are ignored.
            string display = call.display != null ? call.display : "";
            ParkedCallEntry entry = (ParkedCallEntry)call.application_context_get_as(viewModel, typeof(ParkedCallEntry));

            CallEntry.Display(call, ref caller, ref callee, ref display);            
            if (entry == null)
                return;
            
            this.updateEntry = entry;

            // callee goes to From and caller to For, the same order in which SwitchboardAddCall
            // passes them to the entry.
            entry.From = callee;
            entry.For = caller;
            entry.Info = display;
            entry.UpdateCall(call);

            if (Tracer.traceToBuf)
            {                
                entry.Trace(viewModel.Calls.GetCallCount("park:upd"), 0);
            }
            entry.Set_HasJournalInfo(swApp.journalList);
        }

        public void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context)
        {
        }
        #endregion        

        #region ISwitchBoardUserInfoHandler Members
        public void SwitchboardUpdateCall(pelvovo.pbx.ICall call, object ldap, object ldapConfig, object ldapContext)
        {
            // Cleared first, so an entry left over from an earlier update is not given this LDAP
            // result when the call is not in this list.
            this.updateEntry = null;
            SwitchboardUpdateCall(call);
            if (updateEntry != null)
            {
                // The new LDAP result is tied to the entry's freshly updated Info text.
                updateEntry.LdapResult = new SearchResultLdapEntry(updateEntry.Info, ldap, ldapConfig, ldapContext);
            }
        }

        public string SwitchboardGetSupportContext()
        {
            return viewModel.Calls.SwitchboardGetSupportContext("park-calls");
        }
        #endregion        

        public void PbxUnpark(ParkedCallEntry entry)
        {
            if (Tracer.traceToBuf && entry != null)
                Tracer.WriteLine("ParkCtl: Unpark: info={0} handle={1}", entry.Info != null ? entry.Info : "", entry.CallHandle);

            // Nothing happens for a null entry or when there is no PBX. Otherwise an UnPark
            // journal event is written, and the PBX is asked to pick the parked call up, with the
            // entry type and handle passed as context.
            if (entry != null && swApp.pbx != null)
            {
                swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.UnPark);
                swApp.pbx.PbxPickupAsync(new SwitchboardPickupContext(entry.GetType(), entry.call_handle), 0, null, entry.call_handle);
            }
        }

        public void Stop()
        {
            viewModel.Calls.ClearCalls();
            monitors.Clear();
            // Reports the count after clearing, so the app's parked-call display is updated.
            swApp.GuiNotify(pelvovo.pbx.IPbxNotify.ParkedCallsCountChanged, viewModel.Calls.Count.ToString());
        }        

        public bool ProcessShortcut(Shortcuts.ActionType action)
        {
            if (Tracer.traceToBuf)
                Tracer.WriteLine("ParkCtl: action={0} #calls={1}", action.ToString(), viewModel.Calls.Count);
            if (viewModel.Calls.Count <= 0)
                return false;
            // Target choice: the selected call; otherwise the last timed-out call in list order,
            // because the loop keeps overwriting; otherwise the first call. With A (timed out), B,
            // C (timed out) and nothing selected, C is unparked.
            ParkedCallEntry entry = viewModel.SelectedItem as ParkedCallEntry;
            if (entry == null)
            {
                // no selection -> try last timed out entry
                foreach (ParkedCallEntry item in viewModel.Calls)
                {
                    if (item.IsTimeouted) entry = item;
                }                
            }
            if (entry == null) entry = viewModel.Calls.Count > 0 ? viewModel.Calls[0] as ParkedCallEntry : null;

            // Only UnPark is handled here; every other action returns false.
            switch(action)
            {
                case Shortcuts.ActionType.UnPark:
                    if (entry == null)
                        return false;
                    PbxUnpark(entry);
                    return true;
            }
            return false;
        }        

        #region ISwitchboardPersistenceHandler
        public void SetDefaultPersistenceInfo()
        {
            viewModel.SetDefaultPersistenceInfo();	        
        }

        public void WritePersistenceInfo(XmlDocument doc, XmlNode parent)
        {
            viewModel.WritePersistenceInfo(doc, parent, persistenceInfoName);
        }

        public void ReadPersistenceInfo(XmlDocument doc)
        {            
            viewModel.ReadPersistenceInfo(doc, persistenceInfoName);
        }
        #endregion

        #region IDropHelper Members
        /// <summary>
        /// Accepts only items whose exact runtime type is ActiveCallInEntry or ActiveCallOutEntry.
        /// Subclasses and other call kinds are refused.
        /// </summary>
        public bool DragDrop_IsDroppable(object data, ref string dragTip)
        {
            DragDropData ddData = data as DragDropData;
            if (ddData != null && ddData.data != null)
            {
                if (typeof(ActiveCallInEntry) == ddData.data.GetType() || typeof(ActiveCallOutEntry) == ddData.data.GetType())
                {
                    dragTip = ResMan.GetString("strTipDragPark");
                    return true;
                }                
            }            
            return false;
        }        
        
        /// <summary>
        /// Repeats the type check from DragDrop_IsDroppable and asks the PBX to park the dropped
        /// call asynchronously. Without an app or PBX, the drop is ignored.
        /// </summary>
        public void DragDrop_PerformDrop(object data)
        {
            DragDropData ddData = data as DragDropData;
            CallEntry callEntry = ddData != null ? ddData.data as CallEntry : null;

            if (callEntry != null && swApp != null && swApp.pbx != null)
            {
                if (typeof(ActiveCallInEntry) == callEntry.GetType() ||
                    typeof(ActiveCallOutEntry) == callEntry.GetType())
                    swApp.pbx.PbxUserParkAsync(null, callEntry.call_handle, null);    
            }
        }

        public UIElement DragDrop_GetVisual(System.Windows.Input.MouseButtonEventArgs e, ref object data)
        {
            try
            {
                // data is reset first, so an empty list hands back no drag data. With calls
                // present, it becomes the DataContext of the list item under the mouse, and any
                // exception yields no visual.
                data = null;
                if (viewModel.Calls.Count > 0)
                {
                    UIElement item = DragDrop.HitTestHelper_FindAncestor(listView1, typeof(ListViewItem), e);
                    ListViewItem lvItem = item as ListViewItem;
                    data = lvItem != null ? lvItem.DataContext : null;
                    return item;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        public void GuiUserDBUpdate(string ip, string location, pelvovo.pbx.IUser user, pelvovo.pbx.IUserDBUpdateAction action, pelvovo.pbx.IGroup[] oldGroups)
        {
            int countAttention = 0;

            // Only users that parked calls are waiting for matter here. For each such call, alert
            // and channel values of zero or less mark it Attention, and anything else marks it
            // Busy. Any Attention starts the transfer timer.
            UserMonitorConsumer consumer = monitors.Query(user.guid);
            if (consumer == null) return;

            foreach (ParkedCallEntry call in consumer.calls)
            {
                if (user.alert <= 0 && user.channel <= 0)
                {
                    call.StateTransferTarget = CallEntry.BusyStateTransferTarget.Attention;
                    countAttention++;
                }
                else
                {
                    call.StateTransferTarget = CallEntry.BusyStateTransferTarget.Busy;
                }
            }
            if (countAttention > 0)
            {
                TimerAutoBlindTransfer_Start();
            }
        }        

        internal void IncrementTimeoutedCallsCount()
        {
            timeoutedCallsCount++;
            swApp.GuiNotify(pelvovo.pbx.IPbxNotify.ParkedCallsTimeoutedCountChanged, timeoutedCallsCount.ToString());
        }

        internal void DecrementTimeoutedCallsCount()
        {
            // Clamped at zero. The count is reported even when it did not change.
            if (timeoutedCallsCount > 0) timeoutedCallsCount--;
            swApp.GuiNotify(pelvovo.pbx.IPbxNotify.ParkedCallsTimeoutedCountChanged, timeoutedCallsCount.ToString());
        }

        private void DoubleClickAction()
        {
            // Nothing happens on an empty list, and PbxUnpark also ignores a missing selection.
            if (viewModel.Calls.Count > 0)
                PbxUnpark(viewModel.SelectedItem as ParkedCallEntry);
        }        

        private void Startup()
        {
            // check if MainWindow is Window1 -> set swApp
            if (System.Windows.Application.Current.MainWindow != null &&
                System.Windows.Application.Current.MainWindow.GetType() == typeof(Window1))
                swApp = System.Windows.Application.Current.MainWindow as ISwitchboardApp;
            viewModel = new CallEntriesViewModel();
            monitors = new UserMonitorConsumers();
            this.DataContext = viewModel;
            ReadConfig();           
        }

        internal void ReadConfig()
        {
            if (swApp.pbx != null)
            {
                string configVal;
                configVal = swApp.pbx.ConfigGetValue("pbx-alarm-timeout") as string;
                // An empty or missing value keeps 120; a non-numeric one makes Int32.Parse throw.
                alarmTimeout = !string.IsNullOrEmpty(configVal) ? Int32.Parse(configVal) : 120;
            }
        }

        #region TimerAutoBlindTransfer
        
        internal void TimerAutoBlindTransfer_Start()
        {
            if (timerAutoBlindTransfer == null)
            {
                timerAutoBlindTransfer = new System.Windows.Threading.DispatcherTimer();
                timerAutoBlindTransfer.Tick += new EventHandler(TimerAutoBlindTransfer_Tick);
                // Ticks once per second (1000 ms). The handler is attached only once, because the
                // timer is created only once.
                timerAutoBlindTransfer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            }
            timerAutoBlindTransfer.Start();
        }

        internal void TimerAutoBlindTransfer_Stop()
        {
            if (timerAutoBlindTransfer != null)
            {                
                timerAutoBlindTransfer.Stop();
            }
        }

        private void TimerAutoBlindTransfer_Tick(object sender, EventArgs e)
        {
            // Any exception ends the cycle quietly, leaving the timer stopped until
            // GuiUserDBUpdate starts it again.
            try
            {
                // Stopping first makes each tick one step. A call marked Attention becomes
                // Available on this tick and, if still Available, is redirected on the next tick a
                // second later. If a GuiUserDBUpdate in between finds the user busy, it sets the
                // call back to Busy, and the switch then skips it.
                TimerAutoBlindTransfer_Stop();
                int countAttention = 0;

                foreach (ParkedCallEntry call in viewModel.Calls)
                {
                    switch (call.StateTransferTarget)
                    {
                        case CallEntry.BusyStateTransferTarget.Attention:
                            call.StateTransferTarget = CallEntry.BusyStateTransferTarget.Available;
                            countAttention++;
                            break;
                        case CallEntry.BusyStateTransferTarget.Available:
                            // The blind transfer is logged in the journal before the PBX redirect
                            // is requested. A target user no longer known to the PBX is skipped.
                            pelvovo.pbx.IUser user = swApp.pbx.GetUserByGuid(call.guidTargetUser);
                            if (user != null)
                            {
                                swApp.JournalTryAddCallDispatchEvent(call.confID, CallDispatchEvent.CallDispatchEventType.BlindTransfer,
                                                                     user.guid, user.name, user.e164, user.h323);                                
                                swApp.pbx.PbxRedirectAsync(call.call_handle, user.name, user.e164, user.h323);
                            }
                            break;
                    }
                }                                
                // The timer is restarted only if this tick promoted some call, so those calls get
                // their transfer on the next tick.
                if (countAttention > 0)
                {
                    TimerAutoBlindTransfer_Start();
                }
            }
            catch
            {
            }        
        }

        #endregion
    }
}
