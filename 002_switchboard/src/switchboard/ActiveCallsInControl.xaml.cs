/*
 * Shows the incoming active calls in a list and drives them through the PBX. The PBX side calls
 * SwitchboardAddCall, SwitchboardUpdateCall and SwitchboardRemoveCall. Each of these attaches or
 * looks up an ActiveCallInEntry stored on the ICall under the view model key, keeps the view
 * model's call list and selection current, and reports to the journal. User actions (double-click,
 * Space, commands, record and greeting buttons, drag-and-drop) act on the selected entry by
 * issuing asynchronous PBX requests. Settings read in SwNotify_NewConfig decide whether new
 * entries offer recording, whether a greeting starts when a trunk call connects, and whether
 * finished calls are cleared automatically.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using pelvovo.ldap;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// Interaction logic for ActiveCallsInControl.xaml
    /// </summary>
    public partial class ActiveCallsInControl : UserControl, ISwitchboardPersistenceHandler, 
                                                             ISwitchboardCallHandler, ISwitchboardActiveCallHandler, IDragHelper, IDropHelper
    {
        /// <summary>
        /// Opaque value kept for the drag-and-drop helper; this control only stores and returns it.
        /// </summary>
        public object dropContext
        {
            get { return _dropContext; }
            set { _dropContext = value; }
        }

        /// <summary>
        /// Key under which the view model reads and writes this control's layout. Startup fixes it
        /// to "ActiveCallsIn", and the setter discards any assigned value.
        /// </summary>
        public string persistenceInfoName
        {
            get { return _persistenceInfoName; }
            set
            {
            }
        }

        /// <summary>
        /// Called for a new incoming call. It builds an ActiveCallInEntry, attaches it to the call
        /// so later updates and removal can find it, adds it to the list, and records it in the
        /// journal.
        /// </summary>
        public void SwitchboardAddCall(ICall call, SwitchboardCallContext swCallContext)
        {
            bool newCall;
            bool divertedCall;
            // Defaults passed by ref to CallEntry.Display, which may replace them; if it leaves
            // them, the caller shows as anonymous and the target as the main user's h323 name.
            string from = ResMan.GetString("strTipAnonymous");
            string forWho = swApp.mainUser.h323;
            string info = String.Empty;

            CallEntry.Display(call, ref from, ref forWho, ref info, out newCall, out divertedCall, swApp.mainUser.e164, swApp.mainUser.h323);

            // The position number is taken before adding, so with three calls already listed the
            // new entry gets 4. hasRecordConfig comes from the last configuration notification.
            var entry = new ActiveCallInEntry(swCallContext, call, from, forWho, info, call.state, divertedCall, viewModel.Calls.Count+1, hasRecordConfig);

            // Storing the entry under the view model key is what lets SwitchboardUpdateCall and
            // SwitchboardRemoveCall retrieve it with application_context_get_as.
            call.application_context_set(viewModel, entry);
            call.application_context_set("ISwitchboardCallHandler", this);

            entry.IsDivertedCall = divertedCall;

            entry.Cause = call.cause;
            viewModel.Calls.AddCall(entry);

            if (Tracer.traceToBuf)
            {
                entry.Trace(viewModel.Calls.GetCallCount("in:add"), 0);
            }

            // A call that arrives already connected becomes the selection, so the selection-based
            // actions target it.
            if (entry.CallState == (int)ICallState.CONNECT)
            {
                viewModel.SelectedItem = entry;
            }

            SwEvents.RaiseMinimizeCallEvent(swApp, this, entry);
            SwEvents.RaiseAutoFocusCallEvent(swApp, this, entry);

            // hide corresponding wq / xfer calls
            swApp.TryHideWQCallByConfId(entry.confID);
            swApp.TryHideXferCallByConfId(entry.confID);

            swApp.JournalAddCall(entry, call, true, true);
            swApp.JournalCopyLDAPEntryToCallEntry(entry, call);
            entry.Set_HasJournalInfo(swApp.journalList);

            // Only calls that Display flagged as new are checked for fallback; a fallback call
            // also gets a Fallback dispatch event logged against its conference id.
            if(newCall)
            {
                swApp.journalList.JournalVerifyFallBackEvent(entry);
                if(entry.IsFallBackCall)
                {
                    swApp.JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.Fallback, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Called when a call goes away. It finds the entry attached in SwitchboardAddCall, removes
        /// it from the view model, and writes the final call data to the journal.
        /// </summary>
        public void SwitchboardRemoveCall(ICall call)
        {
            var entry = (ActiveCallInEntry)call.application_context_get_as(viewModel, typeof(ActiveCallInEntry));

            if (Tracer.traceToBuf)
            {
                entry.Trace(viewModel.Calls.GetCallCount("in:rem"), 0);
            }

            viewModel.RemoveCall(entry);

            swApp.JournalUpdateCall(entry, call);
        }

        /// <summary>
        /// Called on each change of a known call. It refreshes the entry's text and state, selects
        /// the entry when it connects, may start the greeting, updates the journal and, with speedy
        /// deletion on, clears finished calls.
        /// </summary>
        public void SwitchboardUpdateCall(ICall call)
        {
            bool newCall;
            bool divertedCall;
            bool becameActive = false;
            var entry = (ActiveCallInEntry)call.application_context_get_as(viewModel, typeof(ActiveCallInEntry));
            string from = ResMan.GetString("strTipAnonymous");
            string forWho = swApp.mainUser.h323;
            // Unlike SwitchboardAddCall, info starts from the call's own display text, or empty
            // when that is null.
            string info = call.display ?? String.Empty;

            // Calls with no attached entry are ignored, which also leaves updateEntry null for the
            // LDAP overload.
            if (entry == null)
            {
                return;
            }

            // Handoff to the LDAP overload of SwitchboardUpdateCall, which reads it after this
            // method returns.
            updateEntry = entry;

            CallEntry.Display(call, ref from, ref forWho, ref info, out newCall, out divertedCall, swApp.mainUser.e164, swApp.mainUser.h323);

            // Only the low four bits of the call state are compared with the ICallState values.
            int newState = call.state & 0xf;

            // Checked against the entry's state before UpdateCall overwrites it, so the entry is
            // selected only on the transition into CONNECT, not on every later update while
            // connected.
            if (entry.CallState != (int)ICallState.CONNECT && newState == (int)ICallState.CONNECT)
            {
                becameActive = true;
            }

            // Previous state, also reduced to four bits and captured before UpdateCall;
            // GreetingStart uses it to act only on the move into CONNECT.
            int oldState = entry.CallState & 0xf;

            entry.From = from;
            entry.For = forWho;
            entry.Info = info;
            entry.UpdateCall(call);

            if (Tracer.traceToBuf)
            {
                entry.Trace(viewModel.Calls.GetCallCount("in:upd"), 0);
            }

            if (becameActive)
            {
                viewModel.SelectedItem = entry;
            }

            SwEvents.RaiseMinimizeCallEvent(swApp, this, entry);
            SwEvents.RaiseAutoFocusCallEvent(swApp, this, entry);

            // enable greeting
            if (hasGreetingConfig)
            {
                GreetingStart(oldState, entry, call);
            }

            swApp.JournalUpdateCall(entry, call);
            entry.Set_HasJournalInfo(swApp.journalList);

            // With speedy deletion configured, a call that has reached DISC_IN or IDLE is cleared
            // at once, without user action; the switch reads the state as set by UpdateCall above.
            if(speedyCallDeletion)
            {
                switch (entry.CallState)
                {
                    case (int)ICallState.DISC_IN:
                    case (int)ICallState.IDLE:
                        {
                            if (Tracer.traceToBuf)
                            {
                                Tracer.WriteLine("in:auto-clear({0}) {1}", entry.call_handle, viewModel.Calls.GetCallCount(String.Empty));
                            }

                            // Asynchronous request; the entry is not removed from the list here.
                            swApp.pbx.PbxClearAsync(entry.call_handle);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing in this control.
        /// </summary>
        public void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context)
        {
        }

        // extended SwitchboardUpdateCall: difference, only here there are ldap infos (from PBX)
        // to update the call
        public void SwitchboardUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext)
        {
            // Cleared first so an entry from an earlier update is not reused when this call has no
            // entry.
            updateEntry = null;

            // Runs the normal update, which sets updateEntry only when the call has an attached
            // entry.
            SwitchboardUpdateCall(call);

            if(updateEntry != null)
            {
                // Wraps the LDAP objects with the entry's current Info text into a search result
                // kept on the entry, then passes it to the journal by conference id.
                updateEntry.LdapResult = new SearchResultLdapEntry(updateEntry.Info, ldap, ldapConfig, ldapContext);
                swApp.JournalUpdateCall(call.confId, updateEntry.LdapResult);
            }
        }

        /// <summary>
        /// Support snapshot of the incoming-call list, labelled "in-calls".
        /// </summary>
        public string SwitchboardGetSupportContext()
        {
            return viewModel.Calls.SwitchboardGetSupportContext("in-calls");
        }

        /// <summary>
        /// Handle of the selected entry, or 0 when nothing or something other than an
        /// ActiveCallInEntry is selected.
        /// </summary>
        public int GetActiveCallHandle()
        {
            var entry = viewModel.SelectedItem as ActiveCallInEntry;

            if (entry == null)
            {
                return 0;
            }

            return entry.call_handle;
        }

        public CallEntry GetActiveCallEntry()
        {
            return (viewModel.SelectedItem as CallEntry);
        }

        /// <summary>
        /// Like GetActiveCallHandle but also reports state and hold flag; with no selected
        /// CallEntry it returns 0 with state 0 and not on hold.
        /// </summary>
        public int GetActiveCallHandle(ref ICallState callState, ref bool isOnHold)
        {
            var entry = viewModel.SelectedItem as CallEntry;

            if (entry != null)
            {
                callState = (ICallState)(entry.CallState);
                isOnHold = entry.IsOnHold;

                return entry.call_handle;
            }

            callState = 0;
            isOnHold = false;

            return 0;
        }

        /// <summary>
        /// Fills one and two with the handles of the first two selected entries (0 where absent)
        /// and returns the full selection count, which can exceed 2; three selected calls give both
        /// handles and a result of 3.
        /// </summary>
        public int GetTwoSelectedCallHandles(ref int one, ref int two)
        {
            var nr = viewModel.SelectedItems != null ? viewModel.SelectedItems.Count : 0;
            one = 0;
            two = 0;

            if (nr >= 1)
            {
                one = ((CallEntry)viewModel.SelectedItems[0]).call_handle;
            }

            if (nr >= 2)
            {
                two = ((CallEntry)viewModel.SelectedItems[1]).call_handle;
            }

            return nr;
        }

        /// <summary>
        /// Index is 1-based: 1 maps to the first list entry, and 0 is left as is, so it also maps
        /// to the first. An index past the end or an entry of another type gives 0; index 3 with
        /// two calls yields 0.
        /// </summary>
        public int GetCallHandleByIndex(int index)
        {
            ActiveCallInEntry entry = null;
            if (index >= 1)
            {
                index--;
            }

            if (viewModel.Calls.Count > index)
            {
                entry = viewModel.Calls[index] as ActiveCallInEntry;
            }

            if (entry == null)
            {
                return 0;
            }

            return entry.call_handle;
        }

        /// <summary>
        /// Index handling as in the other overload; also reports state and hold flag, or state 0
        /// and not on hold when no entry is found.
        /// </summary>
        public int GetCallHandleByIndex(int index, ref ICallState callState, ref bool isOnHold)
        {
            ActiveCallInEntry entry = null;
            if (index >= 1)
            {
                index--;
            }
            if (viewModel.Calls.Count > index)
            {
                entry = viewModel.Calls[index] as ActiveCallInEntry;
            }
            if (entry != null)
            {
                callState = (ICallState)entry.CallState;
                isOnHold = entry.IsOnHold;

                return entry.call_handle;
            }
            callState = 0;
            isOnHold = false;

            return 0;
        }

        /// <summary>
        /// Provides the selected call's number and info for a message; returns false when nothing
        /// is selected or the resulting number is empty.
        /// </summary>
        public bool GetSendMessageInfo(ref string e164, ref string info, ref CallEntry call)
        {
            var entry = viewModel.SelectedItem as CallEntry;
            call = entry;
            if (entry != null)
            {
                e164 = entry.From;
                info = entry.Info;
                // Only the part of From before the first colon is kept, so "200:Reception" becomes
                // "200"; a From starting with a colon gives an empty number and a false result.
                if (e164 != null && e164.Length > 0)
                {
                    const char separator = ':';
                    string[] fromParts = e164.Split(separator);
                    if (fromParts != null && fromParts.Length >= 1)
                    {
                        e164 = fromParts[0];
                    }
                }

                return (e164 != null && e164.Length > 0);
            }

            return false;
        }

        /// <summary>
        /// Persistence is delegated to the view model, always under the fixed persistenceInfoName
        /// key.
        /// </summary>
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

        /// <summary>
        /// Starts a drag. It returns the hit element as the drag visual and, when that is a
        /// ListViewItem, its bound entry as data; with an empty list or any exception it returns
        /// null.
        /// </summary>
        public UIElement DragDrop_GetVisual(MouseButtonEventArgs e, ref object data)
        {
            try
            {
                data = null;

                if(viewModel.Calls.Count > 0)
                {
                    UIElement visual = DragDrop.HitTestHelper_FindAncestor(listView1, typeof(ListViewItem), e);
                    ListViewItem lvi = visual as ListViewItem;
                    data = (lvi != null) ? lvi.DataContext : null;

                    return visual;
                }

                return null;
            }
            catch 
            { 
                return null; 
            }
        }

        /// <summary>
        /// Handles a drop by the type of the dragged entry: a parked call is picked up, a
        /// waiting-queue call is picked up to the main user, a transferred call is refetched, and
        /// an incoming call dropped on another incoming call is transferred to it.
        /// </summary>
        public void DragDrop_PerformDrop(object data)
        {
            var ddData = data as DragDropData;
            var entry = (ddData != null) ? ddData.data as CallEntry : null;

            if (entry != null && swApp != null && swApp.pbx != null)
            {
                // Exact type comparisons, so subclasses of these entry types match none of the
                // branches.
                if (typeof(ParkedCallEntry) == entry.GetType())
                {
                    swApp.pbx.PbxPickupAsync(new SwitchboardPickupContext(entry.GetType(), entry.call_handle), 
                                             0, null, entry.call_handle);
                }

                else if (typeof(WQCallEntry) == entry.GetType())
                {
                    ((WQCallEntry)entry).PickupToMainUser(swApp);
                }

                else if (typeof(XferredCallEntry) == entry.GetType())
                {
                    Refetch(entry as XferredCallEntry);
                }

                else if (typeof(ActiveCallInEntry) == ddData.data.GetType())
                {
                    CallEntry drag = null;
                    CallEntry drop = null;

                    // Transfers only when the pointer is over a different list row; a drop on the
                    // dragged row itself or on empty space does nothing.
                    if (GetDragDropCalls(ddData, out drag, out drop))
                    {
                        swApp.pbx.PbxTransferAsync(drag.CallHandle, drop.call_handle);
                        swApp.TrySearchSetInputFocus();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the dragged entry from the drag data and the drop target from the row under the
        /// pointer, with no mouse event passed to the hit test. Returns true only when both are
        /// CallEntry objects with different call handles.
        /// </summary>
        bool GetDragDropCalls(DragDropData d, out CallEntry entryDrag, out CallEntry entryDrop)
        {
            ListViewItem lvi = DragDrop.HitTestHelper_FindAncestor(listView1, typeof(ListViewItem), null) as ListViewItem;

            entryDrag = d.data as CallEntry;
            entryDrop = (lvi != null) ? lvi.DataContext as CallEntry : null;

            if (entryDrag != null && entryDrop != null && entryDrag.CallHandle != entryDrop.CallHandle)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether the dragged data may drop here and sets the tip text. Parked and
        /// transferred calls are always accepted, waiting-queue calls only when CanPick allows, and
        /// incoming calls only when this list holds more than one call.
        /// </summary>
        public Boolean DragDrop_IsDroppable(object data, ref string dragTip)
        {
            var ddData = data as DragDropData;

            if (ddData != null && ddData.data != null)
            {
                if (typeof(ParkedCallEntry) == ddData.data.GetType())
                {
                    dragTip = ResMan.GetString("strTipDragUnpark");
                    return true;
                }

                else if (typeof(WQCallEntry) == ddData.data.GetType())
                {
                    if (((CallEntry)ddData.data).CanPick())
                    {
                        dragTip = ResMan.GetString("strTipDragFetchWQCall");
                        return true;
                    }
                }

                else if (typeof(XferredCallEntry) == ddData.data.GetType())
                {
                    dragTip = ResMan.GetString("strTipDragFetchXferCall");
                    return true;
                }

                else if (typeof(ActiveCallInEntry) == ddData.data.GetType() && viewModel.Calls.Count > 1)
                {
                    CallEntry drag = null;
                    CallEntry drop = null;

                    // The two-call tip is set only when a distinct target row is found, but true
                    // is returned either way; DragDrop_PerformDrop checks the pair again before
                    // transferring.
                    if (GetDragDropCalls(ddData, out drag, out drop))
                    {
                        dragTip = String.Format(ResMan.GetString("formatStrTipDragTransferTwo"), drag.From, drop.From);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on each configuration change, registered in Startup, and refreshes the recording,
        /// greeting, trunk prefix and speedy-deletion settings.
        /// </summary>
        public void SwNotify_NewConfig()
        {
            phoneRecordAssignment = swApp.GetPhoneRecordingAssignment(ref phoneRecordRecording, ref phoneRecordGreeting);

            // A non-empty recording or greeting name switches the feature on; entries created
            // afterwards get the new hasRecordConfig value, and existing ones keep the value they
            // were built with.
            hasRecordConfig = !String.IsNullOrEmpty(phoneRecordRecording);
            hasGreetingConfig = !String.IsNullOrEmpty(phoneRecordGreeting);

            // verify trunk prefix, value was set in switchboard for its own needs
            string host = null;
            bool ldapEncrypt = false;
            string ldapUser = null;
            string ldapPasswd = null;
            string searchBase = null;
            string searchFilter = null;
            string sipProxyUrl = null;
            string sourceBase = null;
            string clientCertificate = null;
            string trustedCaCertificate = null;
            string noRedirectWarningList = null;
            string prefixCountry = null;
            string unused1 = null;
            string publicDomain = null;
            string sourceExcludes = null;
            // Of all LDAP settings returned, only prefixTrunkLine is kept, in the field
            // GreetingStart checks; the other locals are discarded.
            swApp.pbx.ConfigGetLdapConfig(ref host, ref ldapEncrypt, ref ldapUser, ref ldapPasswd, ref searchBase,
                ref searchFilter, ref sipProxyUrl, ref sourceBase, ref clientCertificate, ref trustedCaCertificate,
                ref noRedirectWarningList, ref prefixTrunkLine, ref prefixCountry, ref unused1, ref publicDomain, ref sourceExcludes);

            // verify speedy call option
            string speedyCallValue = swApp.pbx.ConfigGetValue("speedy-call-deletion") as string;
            // A missing value leaves the previous setting. Boolean.Parse accepts only "true" or
            // "false", ignoring case and surrounding whitespace, and throws FormatException
            // otherwise.
            if (speedyCallValue != null)
            {
                speedyCallDeletion = Boolean.Parse(speedyCallValue);
            }
        }

        /// <summary>
        /// Applies a recording or greeting status change to every listed call: recording sets each
        /// entry's checked state, and greeting shows or collapses each entry's greeting button.
        /// </summary>
        internal void SetPhoneRecordingStatus(PhoneRecordingStatus phoneRecStatus)
        {
            switch (phoneRecStatus)
            {
                case PhoneRecordingStatus.RecordingStarted:

                    foreach(ActiveCallInEntry entry in viewModel.Calls)
                    {
                        entry.RecordingChecked = true;
                    }
                    break;

                case PhoneRecordingStatus.RecordingStopped:

                    foreach (ActiveCallInEntry entry in viewModel.Calls)
                    {
                        entry.RecordingChecked = false;
                    }
                    break;

                case PhoneRecordingStatus.GreetingStarted:

                    foreach (ActiveCallInEntry entry in viewModel.Calls)
                    {
                        entry.GreetingButtonVisibility = Visibility.Visible;
                    }
                    break;

                case PhoneRecordingStatus.GreetingStopped:

                    foreach (ActiveCallInEntry entry in viewModel.Calls)
                    {
                        entry.GreetingButtonVisibility = Visibility.Collapsed;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Picks up a waiting-queue entry to the main user, as the drop handler does inline.
        /// </summary>
        void PbxPickupWQCall(WQCallEntry entry)
        {
            entry.PickupToMainUser(swApp);
        }

        /// <summary>
        /// Requests a pickup of a transferred call by its handle, with the entry type in the pickup
        /// context.
        /// </summary>
        public void Refetch(XferredCallEntry entry)
        {
            if (swApp.pbx != null)
            {
                swApp.pbx.PbxPickupAsync(new SwitchboardPickupContext(entry.GetType(), entry.call_handle),
                         0, null, entry.call_handle);
            }
        }

        void PbxConnect(ActiveCallInEntry entry)
        {
            if (swApp.pbx != null)
            {
                swApp.pbx.PbxAcceptAsync(entry.call_handle);
            }
        }

        /// <summary>
        /// Toggles hold. A held call gets a retrieve request followed at once by an accept request,
        /// without waiting for the first; any other call is put on hold.
        /// </summary>
        void PbxHoldRetrieve(ActiveCallInEntry entry)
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

        void PbxPark(ActiveCallInEntry entry)
        {
            if (swApp.pbx != null)
            {
                swApp.pbx.PbxUserParkAsync(null, entry.call_handle, null);
            }
        }

        /// <summary>
        /// Default action for the selected call, shared by double-click and Space. A connected call
        /// toggles hold, an alerting call is accepted, and a disconnected or idle call is cleared;
        /// other states do nothing.
        /// </summary>
        void DoubleClickAction()
        {
            var entry = viewModel.SelectedItem as ActiveCallInEntry;

            if (entry == null)
            {
                return;
            }

            if (swApp.pbx != null)
            {
                switch (entry.CallState)
                {
                    case (int)ICallState.CONNECT:
                        {
                            // disable connect button if retrieve button is active.
                            // retrieve without connect is possible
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

                    case (int)ICallState.ALERT:
                        {
                            swApp.pbx.PbxAcceptAsync(entry.call_handle);
                        }
                        break;

                    case (int)ICallState.DISC_IN:
                    case (int)ICallState.IDLE:
                        {
                            // Clearing uses CallHandleForDisc rather than call_handle.
                            swApp.pbx.PbxClearAsync(entry.CallHandleForDisc);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sends the recording-on code for the selected call, then calls TrySearchSetInputFocus;
        /// RecordStop sends the matching off code.
        /// </summary>
        void RecordStart()
        {
            var entry = viewModel.SelectedItem as ActiveCallInEntry;

            if (entry == null)
            {
                return;
            }

            if (swApp != null && swApp.pbx != null && entry != null)
            {
                swApp.pbx.PbxUserRcAsync(entry.call_handle, (int)IPBXUserRc.FTY_REMOTE_CONTROL_REC_ON);
                swApp.TrySearchSetInputFocus();
            }
        }

        void RecordStop()
        {
            var entry = viewModel.SelectedItem as ActiveCallInEntry;

            if (entry == null)
            {
                return;
            }

            if (swApp != null && swApp.pbx != null && entry != null)
            {
                swApp.pbx.PbxUserRcAsync(entry.call_handle, (int)IPBXUserRc.FTY_REMOTE_CONTROL_REC_OFF);
                swApp.TrySearchSetInputFocus();
            }
        }

        /// <summary>
        /// Requests the greeting for a trunk call on its move into CONNECT. It skips calls already
        /// greeted, calls with no trunk prefix or number, and calls that came from park or
        /// transfer. It also skips held and fallback calls and calls that were already connected.
        /// </summary>
        void GreetingStart(int oldState, ActiveCallInEntry entry, ICall call)
        {
            if (!hasGreetingConfig || entry.wasGreeted || entry == null || call == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(prefixTrunkLine) || String.IsNullOrEmpty(call.e164))
            {
                return;
            }

            // only incoming calls which are not holded, fallbacks, parked or xference
            if (entry.swCallContext != null)
            {
                if (typeof(ParkedCallEntry) == entry.swCallContext.prevType)
                {
                    return;
                }

                if (typeof(XferredCallEntry) == entry.swCallContext.prevType)
                {
                    return;
                }
            }

            // Trunk calls are recognized only by an e164 number starting with the configured
            // prefix; prefix "0" matches "0301234".
            if (call.e164.StartsWith(prefixTrunkLine))
            {
                int newState = call.state & 0xf;
                // A later update of an already connected call has oldState equal to CONNECT and
                // returns here.
                if (newState != (int)ICallState.CONNECT || oldState >= (int)ICallState.CONNECT || entry.IsOnHold
                    || entry.IsFallBackCall || entry.CallState > (int)ICallState.CONNECT)
                {
                    return;
                }

                // play greeting message (prompt)
                if (swApp != null && swApp.pbx != null)
                {
                    // Marked before the request is sent, so later updates never request it again.
                    // The request uses the same remote-control code as RecordStart.
                    entry.wasGreeted = true;
                    swApp.pbx.PbxUserRcAsync(entry.call_handle, (int)IPBXUserRc.FTY_REMOTE_CONTROL_REC_ON);
                }
            }
        }

        /// <summary>
        /// Sends the off code for the selected call when the greeting button is clicked.
        /// </summary>
        void GreetingStop()
        {
            var entry = viewModel.SelectedItem as ActiveCallInEntry;

            if (entry == null)
            {
                return;
            }

            if (swApp != null && swApp.pbx != null && entry != null)
            {
                swApp.pbx.PbxUserRcAsync(entry.call_handle, (int)IPBXUserRc.FTY_REMOTE_CONTROL_REC_OFF);
                swApp.TrySearchSetInputFocus();
            }
        }

        /// <summary>
        /// Runs after InitializeComponent. The app is taken only from a main window of type
        /// Window1; otherwise swApp stays null and no configuration notification is registered.
        /// </summary>
        void Startup()
        {
            _persistenceInfoName = "ActiveCallsIn";

            if (Application.Current.MainWindow != null &&
                Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            if(swApp != null)
            {
                swApp.Add_SwNotify_NewConfig(SwNotify_NewConfig);
            }
            
            // The view model is also the DataContext, so the XAML bindings read its calls and
            // selection.
            viewModel = new ActiveCallsInControlViewModel();
            this.DataContext = viewModel;
        }

        public ActiveCallsInControl()
        {
            this.InitializeComponent();
            Startup();
        }

        // handle double click
        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem lvi = null;
            lvi = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;
            // Acts only when the row under the pointer is the selected one, so double-clicking
            // empty space does nothing.
            if(lvi != null && lvi.DataContext == viewModel.SelectedItem)
            {
                DoubleClickAction();
            }
        }

        public string tabText
        {
            get { return this.myTabbedPaneControl.tabText; }
            set { this.myTabbedPaneControl.tabText = value; }
        }

        // handle 'space'
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Any held modifier key disables the Space shortcut.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Space:
                    DoubleClickAction();
                    // Marked handled so the ListView does not process the Space key as well.
                    e.Handled = true;
                    break;

                default:
                    break;
            }
        }

        // update selection menu
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lw = sender as ListView;
            if (lw != null)
            {
                // The live selection collection is stored for GetTwoSelectedCallHandles, and the
                // journal is then asked to show the selected call's details.
                viewModel.SelectedItems = lw.SelectedItems;
                var callEntry = viewModel.SelectedItem as CallEntry;

                swApp.journalList.JournalTryShowDetails(callEntry);

                e.Handled = true;
            }
        }

        private void recordButton_Unchecked(object sender, RoutedEventArgs e)
        {
            RecordStop();
        }

        private void greetingButton_Click(object sender, RoutedEventArgs e)
        {
            GreetingStop();
        }

        private void recordButton_Checked(object sender, RoutedEventArgs e)
        {
            RecordStart();
        }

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

        private void ActiveCallIn_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Suppresses the default menu and shows a CallContextMenu, created on first opening
            // and reused, filled for the selected call.
            e.Handled = true;
            if (contextMenu == null)
            {
                contextMenu = new CallContextMenu(this, swApp.journalList, swApp as IInputElement, swApp as IInputElement, this, null, null);
            }

            contextMenu.Populate_ContextMenu(
                                             sender as FrameworkElement,
                                             viewModel.SelectedItem as CallEntry
                                            );
        }

        // command handling
        private void Connect_Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Accepts the selected call if there is one, and calls TrySearchSetInputFocus in every
            // case.
            e.Handled = true;

            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("CMD: Connect");
            }

            var entry = viewModel.SelectedItem as ActiveCallInEntry;
            if (entry != null)
            {
                PbxConnect(entry);
            }
            swApp.TrySearchSetInputFocus();
        }

        /// <summary>
        /// Toggles hold on the selected call if there is one, and calls TrySearchSetInputFocus in
        /// every case.
        /// </summary>
        private void HoldRetrieveInOut_Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("CMD: HoldRetrieve");
            }

            e.Handled = true;
            var entry = viewModel.SelectedItem as ActiveCallInEntry;
            if (entry != null)
            {
                PbxHoldRetrieve(entry);
            }
            swApp.TrySearchSetInputFocus();
        }


        private void RectInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            var elem = sender as Rectangle;
            var callEntry = (elem != null) ? ((Rectangle)sender).DataContext as CallEntry : null;
            if (callEntry != null)
            {
                // Hovering an entry's info rectangle sends a journal show-details command with the
                // call's conference id in the parameter string.
                SwitchboardCommands.journalCmd.Execute(String.Format("PARAM-ShowDetails;guid={0}", callEntry.confID), swApp.journalList);
            }
        }

        private void listView1_Loaded(object sender, RoutedEventArgs e)
        {
            // The column context receives the ListView only once the ListView has loaded.
            viewModel.listViewCallsColumnContext.SetListLiew(listView1);
        }

        private ActiveCallsInControlViewModel viewModel;
        /// <summary>
        /// Copied into each new entry in SwitchboardAddCall; set from the recording configuration.
        /// </summary>
        private bool hasRecordConfig = false;
        /// <summary>
        /// Gates GreetingStart; set from the greeting configuration.
        /// </summary>
        private bool hasGreetingConfig = false;
        private PhoneRecordingAssignment phoneRecordAssignment;
        private string phoneRecordRecording;
        private string phoneRecordGreeting;
        /// <summary>
        /// Trunk prefix from the LDAP configuration; while empty, no greeting is started.
        /// </summary>
        private string prefixTrunkLine;
        /// <summary>
        /// When true, calls in DISC_IN or IDLE are cleared automatically in SwitchboardUpdateCall.
        /// </summary>
        private bool speedyCallDeletion = false;
        private object _dropContext;
        private string _persistenceInfoName;
        /// <summary>
        /// Main application window; null when the main window is not a Window1.
        /// </summary>
        ISwitchboardApp swApp;

        /// <summary>
        /// Set by SwitchboardUpdateCall(ICall) for the LDAP overload to read after that call
        /// returns.
        /// </summary>
        private ActiveCallInEntry updateEntry = null;
        /// <summary>
        /// Created on the first context-menu opening and reused afterwards.
        /// </summary>
        CallContextMenu contextMenu;
    }
}
