/*
 * A user control that lists transferred calls and lets the operator pick one back up. The
 * switchboard drives it through ISwitchboardCallHandler callbacks. SwitchboardAddCall builds an
 * XferredCallEntry and registers it in the call's application context under the view model key;
 * update and remove later find the entry through that key. Double-click and the Pickup command
 * refetch the selected entry: they log a journal dispatch event and ask the PBX for an
 * asynchronous pickup. Persistence, the list and selection are delegated to a
 * CallEntriesViewModel. swApp is set in Startup only when the main window is a Window1, and most
 * handlers dereference it without a check.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.Xml;

using pelvovo.pbx;
using pelvovo.ldap;
using pelvovo.util;


namespace switchboard
{
   /// <summary>
   /// Interaction logic for XferCallsMonitorControl.xaml
   /// </summary>
   public partial class XferCallsMonitorControl : UserControl, ISwitchboardPersistenceHandler, ISwitchboardCallHandler, IDragHelper, ISwitchboardXferredCallHandler
   {
      /// <summary>
      /// Created on first use and reused for every later opening.
      /// </summary>
      CallContextMenu contextMenu;

      CallEntriesViewModel viewModel;

      private string _persistenceInfoName;

      internal ISwitchboardApp swApp;

      /// <summary>
      /// Set by SwitchboardUpdateCall(ICall) so the LDAP overload can tell which entry, if any, it
      /// updated.
      /// </summary>
      CallEntry updateEntry;

      public XferCallsMonitorControl(string persistenceInfoName)
      {
         InitializeComponent();
         _persistenceInfoName = persistenceInfoName;
         // Runs after InitializeComponent so the view model becomes the DataContext of the
         // already-built visual tree.
         Startup();
      }

      public string tabText {
         set { myTabbedPaneControl.tabText = value; }
         get { return myTabbedPaneControl.tabText; }
      }

      private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         var item = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;
         // Acts only when the double-clicked row is the selected one. Focus goes back to search in
         // every case.
         if (item != null && item.DataContext == viewModel.SelectedItem) {
            DoubleClickAction();
         }
         swApp.TrySearchSetInputFocus();
      }

      private void listView1_KeyDown(object sender, KeyEventArgs e)
      {
      }

      private void Call_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         // Marking the event handled stops the default context menu; the shared CallContextMenu is
         // filled for the selected entry instead.
         e.Handled = true;
         if (contextMenu == null) {
            contextMenu = new CallContextMenu(null, swApp.journalList, null, null, null, null, this);
         }
         contextMenu.Populate_ContextMenu(sender as FrameworkElement, viewModel.SelectedItem as CallEntry);
      }

      private void Pickup_Command_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = true;
         if (Tracer.traceToBuf) {
            Tracer.WriteLine("CMD: Pickup");
         }
         DoubleClickAction();
         swApp.TrySearchSetInputFocus();
      }

      private void RectInfo_MouseEnter(object sender, MouseEventArgs e)
      {
         var rect = sender as Rectangle;
         var callEntry = rect == null ? null : ((Rectangle)sender).DataContext as CallEntry;
         if (callEntry != null) {
            // Sends a journal command built from the entry's confID; for example, confID "x1"
            // gives "PARAM-ShowDetails;guid=x1".
            SwitchboardCommands.journalCmd.Execute("PARAM-ShowDetails;guid=" + callEntry.confID, swApp.journalList);
         }
      }

      private void listView1_Loaded(object sender, RoutedEventArgs e)
      {
         viewModel.listViewCallsColumnContext.SetListLiew(listView1);
      }

      public string persistenceInfoName {
         get { return _persistenceInfoName; }
         set { /* Setter at least required by XmlSerializer */ }
      }

      public void SwitchboardAddCall(ICall call, SwitchboardCallContext swCallContext)
      {
         string tFromStr = "";
         string tForStr = "";
         string tInfoStr = "";
         // Display fills the From, For and Info strings from the call.
         CallEntry.Display(call, ref tFromStr, ref tForStr, ref tInfoStr);
         bool divertedByLeg2 = call.is_divertedByLeg2();

         //create new entry
         var entry =
             new XferredCallEntry(call, tFromStr, tForStr, tInfoStr, call.state, divertedByLeg2, (viewModel.Calls.Count + 1));
         // These two registrations let SwitchboardRemoveCall and SwitchboardUpdateCall find the
         // entry again, and let others find this handler under the string key.
         call.application_context_set(viewModel, entry);
         call.application_context_set("ISwitchboardCallHandler", this);
         entry.Cause = call.cause;
         viewModel.Calls.AddCall(entry);
         if (Tracer.traceToBuf) {
            entry.Trace(viewModel.Calls.GetCallCount("xfer:add"));
         }
         entry.LdapResult = swApp.JournalLdapEntryByConfID(entry.confID);
         swApp.JournalCopyLDAPEntryToCallEntry(entry, call);
         entry.Set_HasJournalInfo(swApp.journalList);
         // A Transfer dispatch event is recorded only when the journal does not already account
         // for this transfer.
         if (!swApp.journalList.JournalGuessTransferEvent(entry)) {
            swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.Transfer, null, null, entry.E164, entry.H323);
         }
      }

      public void SwitchboardRemoveCall(ICall call)
      {
         // Finds the entry registered by SwitchboardAddCall under the view model key.
         var entry = (XferredCallEntry)call.application_context_get_as(viewModel, typeof(XferredCallEntry));
         if (Tracer.traceToBuf) {
            entry.Trace(viewModel.Calls.GetCallCount("xfer:rem"));
         }
         viewModel.RemoveCall(entry);
      }

      public void SwitchboardUpdateCall(ICall call)
      {
         string tFromStr = "";
         string tForStr = "";
         // Info starts as the call's display text, or empty if that is null, and Display may then
         // change it through the ref argument.
         string tInfoStr = (call.display != null ? call.display : "");
         var entry = (XferredCallEntry)call.application_context_get_as(viewModel, typeof(XferredCallEntry));
         CallEntry.Display(call, ref tFromStr, ref tForStr, ref tInfoStr);

         // Calls this control never added have no entry, so they are ignored and updateEntry stays
         // unchanged.
         if (entry == null) {
            return;
         }
         updateEntry = entry;
         entry.From = tFromStr;
         entry.For = tForStr;
         entry.Info = tInfoStr;
         entry.UpdateCall(call);
         if (Tracer.traceToBuf) {
            entry.Trace(viewModel.Calls.GetCallCount("xfer:upd"));
         }
         entry.Set_HasJournalInfo(swApp.journalList);
      }

      public void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context)
      {
      }

      public void SwitchboardUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext)
      {
         // Cleared first so that an entry from an earlier update is not given this LDAP result
         // when the call has no entry here.
         updateEntry = null;
         SwitchboardUpdateCall(call);
         if (updateEntry != null) {
            updateEntry.LdapResult = new SearchResultLdapEntry(updateEntry.Info, ldap, ldapConfig, ldapContext);
         }
      }

      public string SwitchboardGetSupportContext()
      {
         return viewModel.Calls.SwitchboardGetSupportContext("xfer-calls");
      }

      public void Stop()
      {
         viewModel.Calls.ClearCalls();
      }

      public bool ProcessShortcut(Shortcuts.ActionType action)
      {
         // Reports every shortcut as not handled by this control.
         return false;
      }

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

      public UIElement DragDrop_GetVisual(MouseButtonEventArgs e, ref object data)
      {
         try {
            // data is reset up front so that every path returning null also leaves data null.
            data = null;
            if (viewModel.Calls.Count > 0) {
               // The drag visual is the list row under the mouse, and its DataContext becomes the
               // dragged data. Any exception cancels the drag by returning null.
               var uiElem = DragDrop.HitTestHelper_FindAncestor(this.listView1, typeof(ListViewItem), e);
               var item = uiElem as ListViewItem;
               data = item == null ? null : item.DataContext;
               return uiElem;
            }
            return null;
         } catch { // never mind
            return null;
         }
      }

      public void TryHideXferCallByConfId(string confId)
      {
         viewModel.TryHideWQCallByConfId(confId);
      }

      public void Refetch(XferredCallEntry entry)
      {
         // Nothing happens while there is no PBX. Otherwise a Refetch dispatch event is logged
         // before the pickup request is sent for the entry's call handle.
         if (swApp.pbx != null) {
            swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.Refetch, null, null, null, null);
            swApp.pbx.PbxPickupAsync(new SwitchboardCallContext(entry.GetType()), 0, null, entry.call_handle);
         }
      }

      private void DoubleClickAction()
      {
         // Requires a non-empty list and a selection. The selected item is cast to
         // XferredCallEntry.
         if (viewModel.Calls.Count > 0 && viewModel.SelectedItem != null) {
            Refetch((XferredCallEntry)(viewModel.SelectedItem));
         }
      }

      private void Startup()
      {
         // The exact type is compared, so a window derived from Window1 does not set swApp.
         if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(switchboard.Window1)) {
            swApp = (ISwitchboardApp)Application.Current.MainWindow;
         }
         viewModel = new CallEntriesViewModel();
         DataContext = viewModel;
      }



   }
}
