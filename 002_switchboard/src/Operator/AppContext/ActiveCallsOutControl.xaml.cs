/*
 * Lists the operator's outgoing active calls in a WPF control, driven by PBX add, update and
 * remove notifications that build ActiveCallOutEntry rows in a CallEntriesViewModel bound as
 * DataContext. Each added call gets its entry attached through application_context_set, keyed by
 * the view model, so later update and remove notifications can find that entry again.
 * Configuration reloaded on each new-config notification decides which numbers are hidden, whether
 * call completion is offered and whether disconnected calls are cleared at once. Hidden recording
 * or greeting calls only switch the phone recording status. Some removals are deferred by a
 * one-second dispatcher timer that counts down per-entry ticks. Selection, double click, the space
 * key, context menus and drag-drop become asynchronous PBX requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using pelvovo.pbx;
using System.Xml;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// Interaction logic for ActiveCallsOutControl.xaml
    /// </summary>
	public partial class ActiveCallsOutControl : UserControl, ISwitchboardPersistenceHandler, ISwitchboardCallHandler, ISwitchboardActiveCallHandler, IDragHelper, IDropHelper
	{

		/// <summary>
		/// Holds the Calls list and the selection, and is also the key under which each entry is
		/// attached to its ICall.
		/// </summary>
		private CallEntriesViewModel viewModel;
		/// <summary>
		/// Number prefixes from the "hide-out-calls" setting, with spaces removed; null when the
		/// setting is absent.
		/// </summary>
		private string[] hideCalls;
		/// <summary>
		/// Recording and greeting prefixes filled by GetPhoneRecordingAssignment on each new
		/// configuration; IsHiddenCall ignores them when they are empty.
		/// </summary>
		private string hideRecordingCall;
		private string hideGreetingCall;
		/// <summary>
		/// Copied into each new entry at creation, so a changed setting only affects calls added
		/// afterwards.
		/// </summary>
		private bool isCCAllowed;
		/// <summary>
		/// When true, disconnected calls are cleared on update and HandleTimedRemoval never defers
		/// a removal.
		/// </summary>
		private bool speedyCallDeletion = false;


		#region members defined in IDragHelper, IDropHelper

		private object _dropContext;
		public object dropContext {
			get {
				return _dropContext;
			}
			set {
				_dropContext = value;
			}
		}
		#endregion

		#region members defined in ISwitchboardHandler

		private string _persistenceInfoName;
		/// <summary>
		/// The setter discards any value; the name is fixed to "ActiveCallsOut" in Startup and is
		/// the key used for reading and writing persistence info.
		/// </summary>
		public string persistenceInfoName
		{
			get
			{
				return _persistenceInfoName;
			}
			set
			{
			}
		}

		#endregion

		#region private methods called from the constructor




		/// <summary>
		/// swApp is set only when the main window is a Window1; otherwise it stays null and no
		/// new-config notification is registered.
		/// </summary>
		private void Startup()
		{
			_persistenceInfoName = "ActiveCallsOut";

			if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1)) {
				this.swApp = (ISwitchboardApp) Application.Current.MainWindow;
			}
			if (swApp != null) {
				swApp.Add_SwNotify_NewConfig(new SwNotify_NewConfig(SwNotify_NewConfig));
			}

			viewModel = new CallEntriesViewModel();
			this.DataContext = viewModel;
		}

		#endregion



		#region interface ISwitchboardCallHandler

		#region outgoing - members
		internal ISwitchboardApp swApp;
		#endregion

		/// <summary>
		/// Builds the entry from the strings filled by CallEntry.Display and attaches it to the
		/// call before the hidden check, so hidden calls also carry an entry that
		/// SwitchboardRemoveCall can read.
		/// </summary>
		public void SwitchboardAddCall(ICall call, SwitchboardCallContext swCallContext)
		{
			string calltype = "";
			string to = "";
			string cstatus = "";

			CallEntry.Display(call, ref calltype, ref to, ref cstatus);

			bool isDiverted = call.is_divertedByLeg2() || call.is_divertedByLeg1();
			// The list index is one past the current count, so a call added while three are listed
			// gets 4.
			ActiveCallOutEntry callOutEntry = new ActiveCallOutEntry(call, to, cstatus, call.state, isDiverted, viewModel.Calls.Count + 1, isCCAllowed);
			call.application_context_set(viewModel, callOutEntry);
			call.application_context_set("ISwitchboardCallHandler", this);
			callOutEntry.Cause = call.cause;
			// IsHiddenCall also sets the hidden, recording and greeting flags on the entry, which
			// SwitchboardRemoveCall and SwitchboardUpdateCall read later.
			if (IsHiddenCall(call, callOutEntry)) {
				if (callOutEntry.isRecordingCall) {
					swApp.SetPhoneRecordingStatus(switchboard.PhoneRecordingStatus.RecordingStarted);
				} else if (callOutEntry.isGreetingCall) {
					swApp.SetPhoneRecordingStatus(switchboard.PhoneRecordingStatus.GreetingStarted);
				}
			} else {
				viewModel.Calls.AddCall(callOutEntry);
				if (Tracer.traceToBuf) {
					callOutEntry.Trace(viewModel.Calls.GetCallCount("out:add"), 0);
				}
				// A newly shown call becomes the selected row.
				viewModel.SelectedItem = callOutEntry;
				callOutEntry.Set_HasJournalInfo(swApp.journalList);
			}
		}



		/// <summary>
		/// Hidden entries only switch the recording status back. Visible entries are either kept
		/// for delayed removal or removed at once and passed to the journal.
		/// </summary>
		public void SwitchboardRemoveCall(ICall call)
		{
			ActiveCallOutEntry callOutEntry = (ActiveCallOutEntry) call.application_context_get_as(viewModel, typeof(ActiveCallOutEntry));
			if (callOutEntry.isHiddenCall) {
				if (callOutEntry.isRecordingCall) {
					swApp.SetPhoneRecordingStatus(switchboard.PhoneRecordingStatus.RecordingStopped);
				} else if (callOutEntry.isGreetingCall) {
					swApp.SetPhoneRecordingStatus(switchboard.PhoneRecordingStatus.GreetingStopped);
				}
			} else {

				// When this returns true, the entry stays listed and is skipped by the journal
				// call below; the timer later only removes it from the list.
				if (HandleTimedRemoval(call, callOutEntry)) {
					return;
				}

				if (Tracer.traceToBuf) {
					callOutEntry.Trace(viewModel.Calls.GetCallCount("out:rem"), 0);
				}

				viewModel.RemoveCall(callOutEntry);
				swApp.JournalAddCall(callOutEntry, call, false, false);
			}
		}


		/// <summary>
		/// Calls without an attached entry and hidden calls are ignored. The starting info value
		/// comes from call.display and is then passed by ref to CallEntry.Display.
		/// </summary>
		public void SwitchboardUpdateCall(ICall call)
		{
			bool selectLine = false;
			string calltype = "";
			string to = "";
			string info = call.display != null ? call.display : "";
			ActiveCallOutEntry callOutEntry = (ActiveCallOutEntry) call.application_context_get_as(viewModel, typeof(ActiveCallOutEntry));
			if (callOutEntry == null) {
				return;
			}
			if (callOutEntry.isHiddenCall) {
				return;
			}
			// Set before any further work so the LDAP overload can tell which entry was touched;
			// it stays null on the early returns above.
			updateEntry = callOutEntry;
			CallEntry.Display(call, ref calltype, ref to, ref info);
			// Only the low four bits are compared, so a state of 0x25 counts as 5.
			int state = call.state & 0xF;
			// The old CallState is read before UpdateCall overwrites it, so only a change into
			// CONNECT selects the row.
			if (callOutEntry.CallState != (int)ICallState.CONNECT && state == (int)ICallState.CONNECT) {
				selectLine = true;
			}
			callOutEntry.For = to;
			callOutEntry.UpdateCall(call);
			if (Tracer.traceToBuf) {
				callOutEntry.Trace(viewModel.Calls.GetCallCount("out:upd"), 0);
			}
			if (selectLine) {
				viewModel.SelectedItem = callOutEntry;
			}
			// Once a non-empty ct_e164 or ct_h323 appears, the entry is flagged to stay out of the
			// journal, and nothing here clears that flag again.
			if (!callOutEntry.dontAddToJournal) {
				if ((call.ct_e164 != null && call.ct_e164.Length > 0) || (call.ct_h323 != null && call.ct_h323.Length > 0)) {
					//Dont Add to Journal
					callOutEntry.dontAddToJournal = true;
				}
			}
			callOutEntry.Set_HasJournalInfo(swApp.journalList);

			// With speedy deletion on, every update in a disconnected state sends another clear
			// request for the call handle.
			if (speedyCallDeletion) {
				switch ((ICallState)callOutEntry.CallState) {
					case ICallState.DISC_OUT:
					case ICallState.DISC_IN:
						if (Tracer.traceToBuf) {
							Tracer.WriteLine("out:auto-clear({0}) {1}", callOutEntry.call_handle, viewModel.Calls.GetCallCount(""));
						}
						swApp.pbx.PbxClearAsync(callOutEntry.call_handle);
						break;
				}
			}
		}

		public void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context)
		{
		}

		#region ISwitchboardCallHandler: variant with ldap notification
		/// <summary>
		/// Written by SwitchboardUpdateCall and read immediately afterwards by the LDAP overload.
		/// </summary>
		private CallEntry updateEntry;



		/// <summary>
		/// Runs the normal update, then attaches an LDAP search result to the touched entry.
		/// Unknown or hidden calls get no result because updateEntry stays null.
		/// </summary>
		public void SwitchboardUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext)
		{
			updateEntry = null;
			SwitchboardUpdateCall(call);
			if (updateEntry != null) {
				updateEntry.LdapResult = new SearchResultLdapEntry(updateEntry.Info, ldap, ldapConfig, ldapContext);
			}
		}
		#endregion

		public string SwitchboardGetSupportContext()
		{
			return viewModel.Calls.SwitchboardGetSupportContext("out-calls");
		}

		#endregion



		#region interface ISwitchboardActiveCallHandler


		/// <summary>
		/// Returns 0 when nothing is selected or the selection is not an outgoing entry.
		/// </summary>
		public int GetActiveCallHandle()
		{
			ActiveCallOutEntry entry = viewModel.SelectedItem as ActiveCallOutEntry;
			if (entry == null) {
				return 0;
			}

			return entry.call_handle;
		}

		public CallEntry GetActiveCallEntry()
		{
			return viewModel.SelectedItem as CallEntry;
		}


		/// <summary>
		/// With no selection it reports IDLE, not on hold, and returns 0.
		/// </summary>
		public int GetActiveCallHandle(ref ICallState callState, ref bool isOnHold)
		{
			CallEntry entry = viewModel.SelectedItem as CallEntry;
			if (entry != null) {
				callState = (ICallState) entry.CallState;
				isOnHold = entry.IsOnHold;
				return entry.call_handle;
			}

			callState = ICallState.IDLE;
			isOnHold = false;
			return 0;
		}


		/// <summary>
		/// Fills the handles of the first two selected items in selection order, leaving missing
		/// slots at 0. The returned count may exceed two.
		/// </summary>
		public int GetTwoSelectedCallHandles(ref int one, ref int two)
		{
			int numCalls = 0;

			if (viewModel.SelectedItems != null) {
				numCalls = viewModel.SelectedItems.Count;
			}
			one = 0;
			two = 0;
			if (numCalls >= 1) {
				one = ((CallEntry) viewModel.SelectedItems[0]).call_handle;
			}
			if (numCalls >= 2) {
				two = ((CallEntry)viewModel.SelectedItems[1]).call_handle;
			}

			return numCalls;
		}

		/// <summary>
		/// Fills handles only when exactly two calls are listed, but always returns the count so
		/// the caller can check it.
		/// </summary>
		public int GetTwoOfTwoCallHandles(ref int one, ref int two)
		{
			int numCalls = viewModel.Calls != null ? viewModel.Calls.Count : 0;
			one = 0;
			two = 0;
			if (numCalls == 2) {
				one = viewModel.Calls[0].call_handle;
				two = viewModel.Calls[1].call_handle;
			}

			return numCalls;
		}


		#endregion interface ISwitchboardActiveCallHandler



		#region interface ISwitchboardHandler


		public void SetDefaultPersistenceInfo()
		{
			viewModel.SetDefaultPersistenceInfo();
		}

		public void WritePersistenceInfo(XmlDocument doc, XmlNode parent)
		{
			viewModel.WritePersistenceInfo(doc, parent, this.persistenceInfoName);
		}

		public void ReadPersistenceInfo(XmlDocument doc)
		{
			viewModel.ReadPersistenceInfo(doc, this.persistenceInfoName);
		}
		#endregion interface ISwitchboardHandler



		#region ISwitchboardNotifyMessages

		/// <summary>
		/// hideCalls is reset first, so removing the setting turns hiding off. For example, "9 1,
		/// 0049,," becomes "91,0049,," and then {"91","0049"}. Missing allow-cc or
		/// speedy-call-deletion keys keep their previous values.
		/// </summary>
		public void SwNotify_NewConfig()
		{
			hideCalls = null;
			string val = swApp.pbx.ConfigGetValue("hide-out-calls") as string;
			if (val != null) {
				hideCalls = val.Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}

			swApp.GetPhoneRecordingAssignment(ref hideRecordingCall, ref hideGreetingCall);

			val = swApp.pbx.ConfigGetValue("allow-cc") as string;
			if (val != null) {
				// Boolean.Parse accepts only "true" or "false", ignoring case, and throws
				// FormatException for anything else.
				this.isCCAllowed = Boolean.Parse(val);
			}

			val = swApp.pbx.ConfigGetValue("speedy-call-deletion") as string;
			if (val != null) {
				this.speedyCallDeletion = Boolean.Parse(val);
			}
		}

		#endregion

		public void GuiNotify(IPbxNotify notification, string info)
		{
			switch (notification) {
				// Info such as "handle=23" yields 23. Int32.Parse throws on non-numeric text, and
				// a missing or non-positive handle does nothing. A matching row is removed
				// directly, without a journal entry.
				case IPbxNotify.CallClearForUnknownHandle:

					// # handle=23
					string callHandle = info != null && info.StartsWith("handle=") ? info.Replace("handle=", "") : null;
					int handle = callHandle != null ? Int32.Parse(callHandle) : 0;
					if (handle > 0) {
						foreach (ActiveCallOutEntry entry in this.viewModel.Calls) {
							if (entry.call_handle == handle) {
								if (Tracer.traceToBuf) {
									entry.Trace(viewModel.Calls.GetCallCount("out:rem, final"), 0);
								}
								this.viewModel.Calls.Remove(entry);
								// Leaving the loop right after Remove is required, because
								// changing the collection during foreach invalidates the
								// enumerator.
								break;
							}
						}
					}
					break;

				// Marks every entry of the given conference so HandleTimedRemoval skips its
				// redial-list check for that entry.
				case IPbxNotify.OperatorCallClear:

					// # guid=<confId>: the operator hangs up, no redial-list pop
					string confId = info != null && info.StartsWith("guid=") ? info.Replace("guid=", "") : null;
					foreach (ActiveCallOutEntry entry in this.viewModel.Calls) {
						if (confId != null && entry.confID == confId) {
							entry.isDiscOperatorTriggered = true;
						}
					}
					break;
			}
		}


		#region private and internally called methods (i.e. methods called from XAML)


		/// <summary>
		/// Sends the FTY_REMOTE_CONTROL_CAMP_ON user remote-control request for the selected call,
		/// and does nothing without a selection or PBX.
		/// </summary>
		internal void CallCompletionRequest()
		{
			CallEntry entry = viewModel.SelectedItem as CallEntry;
			if (entry != null && swApp != null && swApp.pbx != null) {
				swApp.pbx.PbxUserRcAsync(entry.call_handle, (int) IPBXUserRc.FTY_REMOTE_CONTROL_CAMP_ON);
			}
		}

		#endregion private and internally called methods (i.e. methods called from XAML)


		#region interface IDrag|DropHelper
		/// <summary>
		/// Returns the list item under the mouse and sets data to its bound entry. It returns null
		/// for an empty list or when an exception is swallowed.
		/// </summary>
		public UIElement DragDrop_GetVisual(MouseButtonEventArgs e, ref object data)
		{
			try {
				data = null;
				if (viewModel.Calls.Count > 0) {
					UIElement result = DragDrop.HitTestHelper_FindAncestor(this.listView1, typeof(ListViewItem), e);
					var item = result as ListViewItem;
					data = item != null ? item.DataContext : null;
					return result;
				}

			} catch {
			}
			return null;
		}

		/// <summary>
		/// Only a dragged outgoing entry is handled: it is transferred with the call on the row
		/// under the pointer, and focus then returns to the search input.
		/// </summary>
		public void DragDrop_PerformDrop(object data)
		{
			DragDropData ddd = data as DragDropData;
			CallEntry drag = ddd != null ? ddd.data as CallEntry : null;
			if (drag != null && swApp != null && swApp.pbx != null && (typeof(ActiveCallOutEntry) == ddd.data.GetType())) {
				//Transfer both lines
				CallEntry entryDrag = null;
				CallEntry entryDrop = null;
				if (GetDragDropCalls(ddd, ref entryDrag, ref entryDrop)) {
					swApp.pbx.PbxTransferAsync(entryDrag.CallHandle, entryDrop.call_handle);
					swApp.TrySearchSetInputFocus();
				}
			}

		}

		// Get the next active callhandle that is not drag-callhandle;
		private bool GetDragDropCalls(DragDropData d, ref CallEntry entryDrag, ref CallEntry entryDrop)
		{
			// Returns false when either side is missing or both have the same handle, so a call is
			// never transferred onto itself.
			UIElement result = DragDrop.HitTestHelper_FindAncestor(this.listView1, typeof(ListViewItem), null);
			var item = result as ListViewItem;
			entryDrag = d.data as CallEntry;
			entryDrop = item != null ? item.DataContext as CallEntry : null;
			if (entryDrag != null && entryDrop != null && entryDrag.CallHandle != entryDrop.CallHandle) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reports droppable whenever an outgoing entry is dragged over more than one listed call,
		/// even over an invalid target; the tip is set only for a valid pair.
		/// </summary>
		public bool DragDrop_IsDroppable(object data, ref string dragTip)
		{
			DragDropData ddd = data as DragDropData;
			if (ddd != null && ddd.data != null && (typeof(ActiveCallOutEntry) == ddd.data.GetType())) {
				if (viewModel.Calls.Count > 1) {
					CallEntry drag = null;
					CallEntry drop = null;
					if (GetDragDropCalls(ddd, ref drag, ref drop)) {
						dragTip = String.Format(ResMan.GetString("formatStrTipDragTransferTwo"), drag.For, drop.For);
					}
					return true;
				}
			}
			return false;
		}
        #endregion

        /// <summary>
        /// The action runs only when the double-clicked row is already the selected item.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;

            if(item != null && item.DataContext == viewModel.SelectedItem)
            {
                DoubleClickAction();
            }
        }
        /// <summary>
        /// Only an unmodified Space key triggers the action and marks the event handled.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Space:
                    DoubleClickAction();
                    e.Handled = true;
                    break;
            }
        }
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // Keeps the list view's live SelectedItems collection, which
                // GetTwoSelectedCallHandles reads.
                this.viewModel.SelectedItems = listView.SelectedItems;
                e.Handled = true;
            }
        }

        private void Context_HoldRetrieve_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ActiveCallOutEntry entry = viewModel.SelectedItem as ActiveCallOutEntry;
            if (entry != null)
            {
                PbxHoldRetrieve(entry);
            }
        }
        private void Context_Park_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ActiveCallOutEntry entry = viewModel.SelectedItem as ActiveCallOutEntry;
            if (entry != null)
            {
                PbxPark(entry);
            }
        }
        /// <summary>
        /// Toggles hold: a held call is retrieved and then accepted, and any other call is put on
        /// hold.
        /// </summary>
        private void PbxHoldRetrieve(ActiveCallOutEntry entry)
        {
            if (swApp.pbx != null)
            {
                if (entry.IsOnHold)
                {
                    swApp.pbx.PbxUserRetrieveAsync(null, entry.call_handle);
                    swApp.pbx.PbxAcceptAsync(entry.call_handle);
                }
                else
                {
                    swApp.pbx.PbxUserHoldAsync(null, entry.call_handle);
                }
            }
        }
        private void PbxPark(ActiveCallOutEntry entry)
        {
            if (swApp.pbx != null)
            {
                swApp.pbx.PbxUserParkAsync(null, entry.call_handle, null);
            }
        }
        /// <summary>
        /// For a connected call it toggles hold the same way as PbxHoldRetrieve. For a disconnected
        /// call it clears CallHandleForDisc. Any other state does nothing.
        /// </summary>
        private void DoubleClickAction()
        {
            ActiveCallOutEntry entry = this.viewModel.SelectedItem as ActiveCallOutEntry;
            if (entry == null)
            {
                return;
            }

            if (swApp.pbx != null)
            {
                switch ((ICallState)entry.CallState)
                {
                    case ICallState.CONNECT:
                        // toggle: Hold/Retrieve
                        {
                            if (entry.IsOnHold)
                            {
                                swApp.pbx.PbxUserRetrieveAsync(null, entry.call_handle);
                                swApp.pbx.PbxAcceptAsync(entry.call_handle);
                            }
                            else
                            {
                                swApp.pbx.PbxUserHoldAsync(null, entry.call_handle);
                            }
                        }
                        break;
                    case ICallState.DISC_OUT:
                    case ICallState.DISC_IN:
                        // release call
                        {
                            swApp.pbx.PbxClearAsync(entry.CallHandleForDisc);
                        }
                        break;
                }
            }
        }



#region private

		/// <summary>
		/// Checks the configured prefixes first, then the recording prefix, then the greeting
		/// prefix, and the first match wins. A number matching both a hide prefix and the recording
		/// prefix is therefore hidden without the recording flag. The empty checks matter because
		/// StartsWith("") is true for every string.
		/// </summary>
		private bool IsHiddenCall(ICall call, ActiveCallOutEntry entry)
		{
			if (call != null && call.e164 != null) {
				if (hideCalls != null) {
					foreach (string num in hideCalls) {
						if (call.e164.StartsWith(num)) {
							entry.isHiddenCall = true;
							return true;
						}
					}
				}
				if (!String.IsNullOrEmpty(hideRecordingCall) && call.e164.StartsWith(hideRecordingCall)) {
					entry.isHiddenCall = true;
					entry.isRecordingCall = true;
					return true;
				}
				if (!String.IsNullOrEmpty(hideGreetingCall) && call.e164.StartsWith(hideGreetingCall)) {
					entry.isHiddenCall = true;
					entry.isGreetingCall = true;
					return true;
				}
			}
			return false;
		}



		/// <summary>
		/// Created on first use and reused afterwards; it ticks once per second.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer timerDelayedRemoval;
		internal void TimerDelayedRemoval_Start()
		{
			if (timerDelayedRemoval == null) {
				timerDelayedRemoval = new System.Windows.Threading.DispatcherTimer();
				timerDelayedRemoval.Tick += new System.EventHandler(this.TimerDelayedRemoval_Tick);
				timerDelayedRemoval.Interval = new System.TimeSpan(0,0,0,0,1000);
			}
			timerDelayedRemoval.Start();
		}
		internal void TimerDelayedRemoval_Stop()
		{
			if (timerDelayedRemoval != null) {
				timerDelayedRemoval.Stop();
			}
		}
		/// <summary>
		/// Stops the timer and decrements every positive counter, collecting entries that reach 0.
		/// These are removed after the loop, since removing inside foreach would break enumeration.
		/// An entry set to 3 goes away on the third tick that sees it. The timer restarts only
		/// while some entry is still counting. If an exception is swallowed, the timer stays
		/// stopped.
		/// </summary>
		private void TimerDelayedRemoval_Tick(object sender, EventArgs e)
		{
			Hashtable toRemove = new Hashtable(10);
			try {
				TimerDelayedRemoval_Stop();

				int waitingForDelayedRemoval = 0;
				foreach (ActiveCallOutEntry entry in viewModel.Calls) {
					if (entry.delayedRemovalTick > 0) {
						if (--entry.delayedRemovalTick <= 0) {
							toRemove.Add(entry, entry);
						} else {
							waitingForDelayedRemoval++;
						}
					}
				}
				if (Tracer.traceToBuf) {
					Tracer.WriteLine("out:timeout(delayed-rem): waiting={0} rem={1}", waitingForDelayedRemoval, toRemove.Count);
				}
				foreach (DictionaryEntry d in toRemove) {
					ActiveCallOutEntry entry = (ActiveCallOutEntry)d.Value;
					if (entry != null) {
						if (Tracer.traceToBuf) {
							entry.Trace(viewModel.Calls.GetCallCount("out:rem, final"), 0);
						}
						viewModel.RemoveCall(entry);
					}
				}
				toRemove.Clear();
				if (waitingForDelayedRemoval > 0) {
					TimerDelayedRemoval_Start();
				}
			} catch {
			}
		}

		/// <summary>
		/// Applies only when speedy deletion is off, and only to calls younger than 2000 ms whose
		/// clear was not triggered by the operator. Such a call is deferred if the head of the
		/// redial list matches its number or its cause is 17. The entry is then refreshed, given 3
		/// ticks, and the timer starts.
		/// </summary>
		private bool HandleTimedRemoval(ICall call, ActiveCallOutEntry entry)
		{
			if (!speedyCallDeletion) {
				bool popped = false;
				if (!entry.isDiscOperatorTriggered && entry.MillisecondsSinceCreation() < 2000) {
					IRedialEntry head = swApp.pbx.RedialList_GetHead();
					if (head != null) {
						popped = head.GuessEquality(null, entry.E164, entry.H323);
					}
					if (!popped) {
						popped = call.cause == 17;
					}
				}
				if (popped) {
					SwitchboardUpdateCall(call);
					entry.delayedRemovalTick = 3;
					TimerDelayedRemoval_Start();
					entry.Trace("out:delay-remove(2s)", 0);
					return true;
				}
			}
			return false;
		}
		#endregion private

        private void ctrl_DragEnter(object sender, DragEventArgs e)
        {
            DragDrop.DragEnter(sender, e);
        }
        private void ctrl_DragLeave(object sender, DragEventArgs e)
        {
            DragDrop.DragLeave(sender, e);
        }
        private void ctrl_DragOver(object sender, DragEventArgs e)
        {
            DragDrop.DragOver(sender, e);
        }
        private void ctrl_Drop(object sender, DragEventArgs e)
        {
            DragDrop.Drop(sender, e);
        }

        /// <summary>
        /// Forwards to the tab text of myTabbedPaneControl.
        /// </summary>
        public string tabText
		{
			set {
				this.myTabbedPaneControl.tabText = value;
			}
			get {
				return this.myTabbedPaneControl.tabText;
			}
		}

		public ActiveCallsOutControl()
		{
			// InitializeComponent runs first so the XAML elements exist before Startup wires the
			// view model.
			this.InitializeComponent();
			this.Startup();
		}

        private void listView1_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the loaded list view to the column context through SetListLiew.
            viewModel.listViewCallsColumnContext.SetListLiew(listView1);
        }
    }

	/// <summary>
	/// Adds the hidden, recording and greeting flags set by IsHiddenCall, plus a bindable
	/// call-completion flag, and passes null as the base constructor's second argument.
	/// </summary>
	public class ActiveCallOutEntry : CallEntry
	{
		#region members

		private bool _isCCAllowed;
		internal bool isHiddenCall;
		internal bool isRecordingCall;
		internal bool isGreetingCall;
		#endregion

		#region properties

		public bool IsCCAllowed {
			get {
				return _isCCAllowed;
			}
			set {
				// Raises the change notification only when the value actually changes.
				if (_isCCAllowed != value) {
					_isCCAllowed = value;
					NotifyPropertyChanged("IsCCAllowed");
				}
			}
		}
		#endregion

		public ActiveCallOutEntry(ICall call, string _for, string _info, int _callstate, bool _isDiverted, int _listIndex, bool _isCCAllowed)
			: base(call, null, _for, _info, _callstate, _isDiverted, _listIndex)
		{
			this.IsCCAllowed = _isCCAllowed;
		}
	}
}
