/*
 * Routes each call the PBX wrapper reports to the screen that shows it: a waiting queue, or the
 * operator's parked, transferred, outgoing or incoming calls. It also keeps a call count per
 * screen for the tab labels. GuiAddCall chooses the screen with ScreenForCall, while removals and
 * updates find it through the call's application context under callHandlerKey. When a live call
 * leaves a screen, the type of its list entry is kept by conf id in prevTypeByConfId, so the next
 * screen gets that type in its SwitchboardCallContext. Dispatch events become sub-entries of the
 * call's journal entry, or wait in pendingDispatchEvents until JournalAddCall sees the call.
 * Shortcut keys and routed commands end in ProcessShortcut or the command methods, which act on
 * the selected calls through the wrapper's async requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The call screens (incoming, outgoing, parked, transferred calls) and the call journal: Window1 creates them,
    /// hands each PBX call to the screen it belongs to, and runs the call commands and shortcuts through them.
    /// </summary>
    public partial class Window1
    {
        /// <summary>
        /// The key under which a call's application context holds the screen that shows it;
        /// HandlerOf reads it, and RemoveCallFrom removes it when the call leaves that screen.
        /// </summary>
        private const string callHandlerKey = "ISwitchboardCallHandler";

        /// <summary>
        /// The operator's call screens and the journal; they stay null until CreateCallScreens
        /// runs, and most call methods below rely on them.
        /// </summary>
        private ActiveCallsInControl inCalls;
        private ActiveCallsOutControl outCalls;
        private ParkedCallsControl parkedCalls;
        private XferCallsMonitorControl xferCalls;
        private JournalControl journal;
        /// <summary>
        /// Holds the four call screens and the busy lamp field (CreateBusyFields adds it). The
        /// journal and the two search screens are read, written and reset on their own beside this
        /// list.
        /// </summary>
        private List<ISwitchboardPersistenceHandler> persistenceHandlers = new List<ISwitchboardPersistenceHandler>();
        /// <summary>
        /// Calls per screen; waiting queues get an entry the first time one of their calls is
        /// counted.
        /// </summary>
        private Dictionary<ISwitchboardCallHandler, int> callCounts = new Dictionary<ISwitchboardCallHandler, int>();
        // the list entry type a live call had on the screen it left (unpark, refetch, pickup from a queue)
        private Hashtable prevTypeByConfId = new Hashtable();
        // dispatch events of calls that have no journal entry yet, by conf id
        private Hashtable pendingDispatchEvents = new Hashtable();
        /// <summary>
        /// ScreenForCall searches these by user handle for calls that are not the operator's.
        /// </summary>
        private List<WaitingQueueControl> waitingQueues = new List<WaitingQueueControl>();
        private SwNotify_NewConfig swNotifyNewConfig;
        /// <summary>
        /// Follows the mute notifications, not the Mute command, so the next Mute sends the
        /// opposite of the last reported state.
        /// </summary>
        private bool isMuted;

        #region ISwitchboardApp: calls

        public JournalControl journalList { get { return journal; } }

        public string emailDomain
        {
            get
            {
                // Null until the operator's user record is known.
                return (mainUserRecord != null) ? mainUserRecord.v10Domain : null;
            }
        }

        // the waiting queues' night-switch settings are being changed (configuration dialog)
        public bool dirtyCfgWQ1 { get; set; }

        // a call of a waiting queue is taken by a redirect to the operator instead of a pickup
        public bool wqPickupAsRedirect
        {
            get
            {
                bool value;
                // bool.TryParse ignores case and surrounding blanks, so "TRUE" gives true. A
                // missing value, a value that is not a string, or "1" all give false.
                return bool.TryParse(pbx.ConfigGetValue("wq-pickup-as-redirect") as string, out value) && value;
            }
        }

        public void Add_SwNotify_NewConfig(SwNotify_NewConfig handler)
        {
            // Added with +=, so a handler added twice is called twice on each new configuration.
            swNotifyNewConfig += handler;
        }

        // after an action the keyboard goes back to the search box of the search screen
        public void TrySearchSetInputFocus()
        {
            // Does nothing while no search screen is current.
            if (currentSearchHandler != null) currentSearchHandler.SwSearchSetFocusOnSearchBox();
        }

        public void TryHideWQCallByConfId(string confId)
        {
            // Every queue is given the conf id; each queue matches it against its own calls.
            foreach (WaitingQueueControl wq in waitingQueues) wq.TryHideWQCallByConfId(confId);
        }

        public void TryHideXferCallByConfId(string confId)
        {
            // Needs xferCalls, so it can only be called after CreateCallScreens.
            xferCalls.TryHideXferCallByConfId(confId);
        }

        public PhoneRecordingAssignment GetPhoneRecordingAssignment(ref string recording, ref string greeting)
        {
            PhoneRecordingAssignment assignment;
            // Parsed without regard to case, so "greeting" gives Greeting; a missing or unknown
            // value gives None.
            if (!Enum.TryParse(pbx.ConfigGetValue("recording-selection") as string, true, out assignment)) assignment = PhoneRecordingAssignment.None;
            string number = pbx.ConfigGetValue("recording-dest-number") as string;
            // The configured number goes to just one of the two outputs, and the other is set to
            // null. With None both are null, even when a number is configured.
            recording = (assignment == PhoneRecordingAssignment.Recording) ? number : null;
            greeting = (assignment == PhoneRecordingAssignment.Greeting) ? number : null;
            return assignment;
        }

        public void SetPhoneRecordingStatus(PhoneRecordingStatus status)
        {
            inCalls.SetPhoneRecordingStatus(status);
        }

        /// <summary>
        /// Redirects a call to a target; a target user who is busy gets the call parked instead, and the parked
        /// calls transfer it when the user is free (DestinationBusy event for the user's guid).
        /// </summary>
        public void CallRedirectOrPark(CallEntry entry, string guid, string cn, string e164, string h323)
        {
            // Without an entry or a PBX connection nothing is recorded and nothing is sent.
            if (entry == null || pbx == null) return;

            // Only a guid leads to a user lookup, so a target given just by cn, e164 or h323 is
            // never seen as busy and is always redirected.
            IUser user = !string.IsNullOrEmpty(guid) ? pbx.GetUserByGuid(guid) : null;
            // A user counts as busy while anything alerts or any channel is in use. For example,
            // alert 0 and channel 1 makes the user busy.
            bool busy = user != null && (user.alert > 0 || user.channel > 0);
            // A call that is already parked is redirected even to a busy user, so it is not parked
            // a second time.
            if (busy && !(entry is ParkedCallEntry))
            {
                // The event is recorded before the park request is sent. The parked calls screen
                // can then match the parked call to its target user.
                JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.DestinationBusy, guid, cn, e164, h323);
                pbx.PbxUserParkAsync(null, entry.call_handle, null);
            }
            else
            {
                // Recorded as a blind transfer before the redirect request goes out, with the same
                // target data that the request carries.
                JournalTryAddCallDispatchEvent(entry.confID, CallDispatchEvent.CallDispatchEventType.BlindTransfer, guid, cn, e164, h323);
                pbx.PbxRedirectAsync(entry.call_handle, cn, e164, h323);
            }
        }

        #endregion

        #region ISwitchboardApp: journal

        public void JournalAddCall(CallEntry entry, ICall call, bool noStateLimit, bool noTimeLimit)
        {
            // Events that arrived before the call had a journal entry are attached to the entry
            // here, ahead of the journal add. They are then dropped, so they are attached only
            // once.
            ArrayList events = (entry.confID != null) ? pendingDispatchEvents[entry.confID] as ArrayList : null;
            if (events != null)
            {
                foreach (CallDispatchEvent cde in events) entry.AddDispatchEvent(cde);
                pendingDispatchEvents.Remove(entry.confID);
            }
            journal.JournalAddCall(entry, call, noStateLimit, noTimeLimit);
        }

        public void JournalUpdateCall(CallEntry entry, ICall call)
        {
            journal.JournalUpdateCall(entry, call);
        }

        public void JournalUpdateCall(string confId, SearchResultLdapEntry ldapResult)
        {
            journal.JournalUpdateCall(confId, ldapResult);
        }

        public void JournalCopyLDAPEntryToCallEntry(CallEntry entry, ICall call)
        {
            journal.JournalCopyLDAPEntryToCallEntry(entry, call);
        }

        public SearchResultLdapEntry JournalLdapEntryByConfID(string confId)
        {
            return journal.JournalLdapEntryByConfID(confId);
        }

        public JournalEntry JournalEntryLookupByConfID(string confId)
        {
            return journal.JournalEntryLookupByConfID(confId);
        }

        /// <summary>
        /// An event of a call (transfer, park, ...) becomes a sub-entry of its journal entry, or waits for it.
        /// </summary>
        public void JournalTryAddCallDispatchEvent(string confId, CallDispatchEvent.CallDispatchEventType type, string guid = null, string cn = null, string e164 = null, string h323 = null)
        {
            // A call without a conf id cannot be matched to a journal entry, so its event is
            // dropped.
            if (string.IsNullOrEmpty(confId)) return;

            JournalEntry master = journal.JournalEntryLookupByConfID(confId);
            if (master != null)
            {
                // A sub-entry stamped with the current time and a zero duration, whose display
                // text is the event type's name, for example "DestinationBusy".
                JournalEntry eventEntry = new JournalEntry(null, JournalEntry.JournalEntryType.EventEntry, null, null, 0, e164, h323, null, cn, type.ToString(), 0, false, false, DateTime.Now, TimeSpan.Zero);
                eventEntry.guidTargetUser = guid;
                master.AddSubEntry(eventEntry);
                return;
            }

            // There is no journal entry yet, so the event waits under the conf id. Several events
            // for one call keep their order; GuiRemoveCall discards them once the call has ended.
            ArrayList events = pendingDispatchEvents[confId] as ArrayList;
            if (events == null) pendingDispatchEvents[confId] = events = new ArrayList();
            events.Add(new CallDispatchEvent(type, guid, cn, e164, h323));
        }

        public bool MailtoURLMessage_FromCall(JournalEntry entry, ref string title, ref string body, ref string e164CallBack)
        {
            // With no entry the ref values are left as the caller passed them.
            if (entry == null) return false;

            // encoded here: the journal menu's parameter that carries them is split at ';'
            title = Util.UrlEncodeSparse(ResMan.GetString("strEmailSubjectDefault"));
            // The callback number is passed on as it is and is not URL-encoded.
            e164CallBack = entry.E164;
            // The body has three lines: time stamp, display name, and number or H.323 name.
            body = Util.UrlEncodeSparse(string.Format("{0}\n{1}\n{2}", entry.TimeStamp, entry.EntryDisplay, entry.E164H323Display));
            return true;
        }

        public void WebClick(string uri)
        {
            try
            {
                // The URI is opened by the shell; a failure is logged rather than passed on to the
                // caller.
                Process.Start(uri);
            }
            catch (Exception exc)
            {
                GuiLogException("WebClick " + uri, exc);
            }
        }

        #endregion

        #region screens

        // the call screens in the active area, the journal beside the main area
        private void CreateCallScreens()
        {
            inCalls = new ActiveCallsInControl();
            outCalls = new ActiveCallsOutControl();
            parkedCalls = new ParkedCallsControl("ParkedCalls");
            xferCalls = new XferCallsMonitorControl("XferredCalls");
            journal = new JournalControl();

            // The outgoing calls take column 2 of the active area, and the incoming calls keep the
            // grid's default column.
            Grid.SetColumn(outCalls, 2);
            activeArea.Children.Add(inCalls);
            activeArea.Children.Add(outCalls);
            activeRightPanel.Children.Add(parkedCalls);
            activeRightPanel.Children.Add(xferCalls);
            journalArea.Child = journal;

            // The journal is not added here; the GUI-state methods handle it separately.
            persistenceHandlers.AddRange(new ISwitchboardPersistenceHandler[] { inCalls, outCalls, parkedCalls, xferCalls });
            // Each tab starts with a count of 0, so its label is filled before the first call
            // arrives.
            foreach (ISwitchboardCallHandler handler in new ISwitchboardCallHandler[] { inCalls, outCalls, parkedCalls, xferCalls }) SetCallCount(handler, 0);
            // The parked calls tab gets its label from this notification, not from SetCallCount.
            GuiNotifyScreens(IPbxNotify.ParkedCallsCountChanged, "0");

            // The journal reads its saved entries first, and the waiting queues and search screens
            // are created after it.
            journal.ReadEntriesFromFile();
            CreateWaitingQueues();
            CreateSearchScreens();
        }

        private void SetCallCount(ISwitchboardCallHandler handler, int count)
        {
            // Only the incoming, outgoing and transferred tabs show the count in their labels; the
            // parked tab and the waiting queues are counted without a label change.
            callCounts[handler] = count;
            if (handler == inCalls) inCalls.tabText = string.Format(ResMan.GetString("formatStrTabLabelIncomingCalls"), count);
            else if (handler == outCalls) outCalls.tabText = string.Format(ResMan.GetString("formatStrTabLabelOutgoingCalls"), count);
            else if (handler == xferCalls) xferCalls.tabText = string.Format(ResMan.GetString("formatStrTabLabelXferredCalls"), count);
        }

        private void CountCall(ISwitchboardCallHandler handler, int delta)
        {
            int count;
            // A screen with no entry yet starts from 0.
            callCounts.TryGetValue(handler, out count);
            // The count is clamped at zero: a count of 0 with delta -1 stays 0 rather than
            // becoming -1.
            SetCallCount(handler, Math.Max(0, count + delta));
        }

        private void StopCallScreens()
        {
            // Only the transferred calls' count is set back to 0 here. The remembered entry types
            // are cleared, so they do not carry over to the calls that come later.
            parkedCalls.Stop();
            xferCalls.Stop();
            SetCallCount(xferCalls, 0);
            foreach (WaitingQueueControl wq in waitingQueues) wq.Stop();
            prevTypeByConfId.Clear();
        }

        private void ReadScreensGuiStates(XmlDocument doc)
        {
            foreach (ISwitchboardPersistenceHandler handler in persistenceHandlers)
            {
                // Each handler is set to its defaults before it reads the document.
                handler.SetDefaultPersistenceInfo();
                handler.ReadPersistenceInfo(doc);
            }
            journal.SetDefaultPersistenceInfo();
            journal.ReadPersistenceInfo(doc);
            foreach (ISwitchboardSearchHandler search in new ISwitchboardSearchHandler[] { searchPbx, searchLdap })
            {
                search.SetDefaultPersistenceInfo();
                search.ReadPersistenceInfo(doc);
            }
        }

        private void WriteScreensGuiStates(XmlDocument doc, XmlNode guistates)
        {
            // Written in the same order that ReadScreensGuiStates reads them.
            foreach (ISwitchboardPersistenceHandler handler in persistenceHandlers) handler.WritePersistenceInfo(doc, guistates);
            journal.WritePersistenceInfo(doc, guistates);
            searchPbx.WritePersistenceInfo(doc, guistates);
            searchLdap.WritePersistenceInfo(doc, guistates);
        }

        private void ResetScreensGuiStates()
        {
            foreach (ISwitchboardPersistenceHandler handler in persistenceHandlers) handler.SetDefaultPersistenceInfo();
            journal.SetDefaultPersistenceInfo();
            searchPbx.SetDefaultPersistenceInfo();
            searchLdap.SetDefaultPersistenceInfo();
        }

        // the calls of the lists and the PBX wrapper's statistics go into the trace that is confirmed
        private void WriteSupportContext()
        {
            // Runs only while the trace goes to the buffer and a PBX connection exists.
            if (!Tracer.traceToBuf || pbx == null) return;
            // The waiting queues are listed after the four operator screens, and each screen
            // writes one line.
            foreach (ISwitchboardCallHandler handler in new ISwitchboardCallHandler[] { inCalls, outCalls, parkedCalls, xferCalls }.Concat(waitingQueues))
            {
                Tracer.WriteLine("{0}", handler.SwitchboardGetSupportContext());
            }
            Tracer.WriteLine("{0}", pbx.GetSupportStatistics());
        }

        private void RaiseNewConfig()
        {
            // The index gets its new settings before the handlers are told, so handlers that
            // search on the notification already use them.
            ConfigureIndex();
            if (swNotifyNewConfig != null) swNotifyNewConfig();
        }

        #endregion

        #region IPbxGui: calls

        // the screen of a call: a waiting queue's, or by the call's state the operator's parked, transferred, outgoing or incoming calls
        private ISwitchboardCallHandler ScreenForCall(ICall call)
        {
            // A call of another user goes to the waiting queue with that user handle; with no such
            // queue it gets no screen and GuiAddCall ignores it. While mainUser is null, every
            // call goes to the operator's screens.
            if (mainUser != null && call.user != mainUser.handle)
            {
                foreach (WaitingQueueControl wq in waitingQueues)
                {
                    if (wq.user_handle == call.user) return wq;
                }
                return null;
            }
            // The order sets the priority: a parked outbound call goes to the parked calls, and a
            // transferred outbound call to the transferred calls.
            if (call.parked) return parkedCalls;
            if (call.isXferredCall) return xferCalls;
            if (call.outbound) return outCalls;
            return inCalls;
        }

        private static Type EntryTypeOf(ISwitchboardCallHandler handler)
        {
            if (handler is ParkedCallsControl) return typeof(ParkedCallEntry);
            if (handler is XferCallsMonitorControl) return typeof(XferredCallEntry);
            if (handler is WaitingQueueControl) return typeof(WQCallEntry);
            if (handler is ActiveCallsOutControl) return typeof(ActiveCallOutEntry);
            // Any other handler, ActiveCallsInControl included, maps to the incoming entry type.
            return typeof(ActiveCallInEntry);
        }

        private static ISwitchboardCallHandler HandlerOf(ICall call)
        {
            // Null where the call has no screen stored under the key.
            return call.application_context_get_as(callHandlerKey, typeof(ISwitchboardCallHandler)) as ISwitchboardCallHandler;
        }

        private void AddCallTo(ISwitchboardCallHandler handler, ICall call, Type prevType)
        {
            // The count goes up only after the screen has taken the call.
            handler.SwitchboardAddCall(call, new SwitchboardCallContext(prevType));
            CountCall(handler, 1);
        }

        private void RemoveCallFrom(ISwitchboardCallHandler handler, ICall call)
        {
            handler.SwitchboardRemoveCall(call);
            call.application_context_remove(callHandlerKey);
            CountCall(handler, -1);
        }

        public void GuiAddCall(ICall call)
        {
            // A call with no screen is neither shown, counted nor looked up.
            ISwitchboardCallHandler handler = ScreenForCall(call);
            if (handler == null) return;

            Type prevType = (call.confId != null) ? prevTypeByConfId[call.confId] as Type : null;
            // The remembered type is used once; a later add with the same conf id starts with
            // null.
            if (prevType != null) prevTypeByConfId.Remove(call.confId);
            AddCallTo(handler, call, prevType);
            // A reverse directory lookup is started for each call that is added; its answer
            // arrives through the GuiUpdateCall overload that takes ldap data.
            pbx.DirectoryReverseLookupForCall(call);
        }

        public void GuiRemoveCall(ICall call)
        {
            ISwitchboardCallHandler handler = HandlerOf(call);
            if (handler == null) return;

            // Only the low four bits are compared with the call states; for example, state 0x23 is
            // compared as 3.
            int state = call.state & 0xf;
            // A call that leaves before it is disconnected, or leaves because it is parked, keeps
            // its entry type for the next screen that takes the same conf id.
            if (call.confId != null && (state < (int)ICallState.DISC_IN || state == (int)ICallState.PARKED))
            {
                prevTypeByConfId[call.confId] = EntryTypeOf(handler);
            }
            else if (call.confId != null)
            {
                // The call has ended, so dispatch events that never reached a journal entry are
                // dropped.
                pendingDispatchEvents.Remove(call.confId);
            }
            RemoveCallFrom(handler, call);
        }

        // a call that changed its screen (parked, transferred) is handed on, with the type of the entry it had
        private ISwitchboardCallHandler HandOnIfMoved(ICall call)
        {
            ISwitchboardCallHandler handler = HandlerOf(call);
            ISwitchboardCallHandler screen = ScreenForCall(call);
            // Where the call has no stored screen, no current screen, or the same screen, the
            // stored handler is returned for a normal update.
            if (handler == null || screen == null || handler == screen) return handler;

            RemoveCallFrom(handler, call);
            // The new screen gets the old entry type. Null is returned, so GuiUpdateCall does not
            // update the call again on top of the add.
            AddCallTo(screen, call, EntryTypeOf(handler));
            return null;
        }

        public void GuiUpdateCall(ICall call)
        {
            ISwitchboardCallHandler handler = HandOnIfMoved(call);
            // A moved call gets no second update here, because the add to its new screen already
            // carries its state.
            if (handler != null) handler.SwitchboardUpdateCall(call);
            pbx.DirectoryReverseLookupForCall(call);
        }

        // the caller's name found by the reverse lookup
        public void GuiUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext)
        {
            ISwitchboardCallHandler handler = HandlerOf(call);
            // Calls with no stored screen ignore the lookup result.
            if (handler != null) handler.SwitchboardUpdateCall(call, ldap, ldapConfig, ldapContext);
        }

        public void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups)
        {
            // The full-text index is updated before the screens, so a search they trigger sees the
            // change.
            if (action == IUserDBUpdateAction.remove) _index.Remove(user);
            else _index.AddOrUpdate(user);
            parkedCalls.GuiUserDBUpdate(ip, location, user, action, oldGroups);
            searchPbx.GuiUserDBUpdate(ip, location, user, action, oldGroups);
            searchLdap.GuiUserDBUpdate(ip, location, user, action, oldGroups);
            // The busy lamp field exists only after the window has loaded.
            if (_busyFields != null) _busyFields.GuiUserDBUpdate(ip, location, user, action, oldGroups);
        }

        private void GuiNotifyScreens(IPbxNotify notification, string info)
        {
            switch (notification)
            {
                case IPbxNotify.CallClearForUnknownHandle:
                case IPbxNotify.OperatorCallClear:
                    // Both clear notifications concern the operator's outgoing calls.
                    outCalls.GuiNotify(notification, info);
                    break;
                case IPbxNotify.ParkedCallsCountChanged:
                    parkedCalls.tabText = string.Format(ResMan.GetString("formatStrTabLabelParkedCalls"), info);
                    break;
                case IPbxNotify.ParkedCallsTimeoutedCountChanged:
                    // An info of "0" clears the alarm status; any other value shows the number of
                    // timed-out parked calls.
                    if (info != "0") alarmControl.StatusInfo(string.Format("{0}: {1}", ResMan.GetString("strLabelAlarmTimeout"), info));
                    else alarmControl.StatusClear();
                    break;
                case IPbxNotify.MuteStatuseToOn:
                    isMuted = true;
                    alarmControl.StatusInfo(ResMan.GetString("strTipMutedCall"));
                    break;
                case IPbxNotify.MuteStatusToOff:
                    isMuted = false;
                    alarmControl.StatusClear();
                    break;
            }
        }

        #endregion

        #region call commands and shortcuts

        // the selected call of the incoming calls, else of the outgoing calls
        private int ActiveCall(ref bool onHold, out CallEntry entry)
        {
            ICallState state = ICallState.IDLE;
            // The selected incoming call is preferred; the outgoing calls are asked only when no
            // incoming call is selected, and the entry then comes from the same list as the
            // handle.
            int handle = inCalls.GetActiveCallHandle(ref state, ref onHold);
            entry = inCalls.GetActiveCallEntry();
            if (handle == 0)
            {
                handle = outCalls.GetActiveCallHandle(ref state, ref onHold);
                entry = outCalls.GetActiveCallEntry();
            }
            return handle;
        }

        // the n-th incoming call, or the selected one while it rings, is answered; else the search's target is called
        private void Connect(int index)
        {
            ICallState state = ICallState.IDLE;
            bool onHold = false;
            // Index 0 means the selected incoming call, and 1 to 9 mean the call at that position
            // in the incoming list.
            int handle = (index > 0) ? inCalls.GetCallHandleByIndex(index) : inCalls.GetActiveCallHandle(ref state, ref onHold);
            // A call chosen by position is answered in any state; the selected call only while its
            // state is below CONNECT.
            if (handle != 0 && (index > 0 || state < ICallState.CONNECT))
            {
                pbx.PbxAcceptAsync(handle);
                // the busy lamp field in the search area gives way to the search, as its option says
                if (_currentSearchScreen == ISearchScreen.BusyField && _busyFields != null && _busyFields.OnAcceptSwitchToSearchScreen) RemoveSearchScreen(ISearchScreen.BusyField);
            }
            else if (index == 0 && currentSearchHandler != null)
            {
                string guid = null, e164 = null, cn = null, h323 = null;
                currentSearchHandler.SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref cn, ref h323);
                // With no number and no name there is no call to make.
                if (e164 == null && cn == null && h323 == null) return;
                // The call is placed from the operator's user, and the search results are cleared
                // afterwards.
                pbx.PbxCallAsync(mainUser.handle, cn, e164, h323, false);
                ClearCurrentSearchResults();
            }
        }

        private void HoldRetrieve()
        {
            bool onHold = false;
            CallEntry entry;
            int handle = ActiveCall(ref onHold, out entry);
            if (handle == 0) return;
            // A held call is retrieved and accepted; a call that is not held is put on hold.
            if (onHold)
            {
                pbx.PbxUserRetrieveAsync(null, handle);
                pbx.PbxAcceptAsync(handle);
            }
            else
            {
                pbx.PbxUserHoldAsync(null, handle);
            }
        }

        private void Park()
        {
            bool onHold = false;
            CallEntry entry;
            int handle = ActiveCall(ref onHold, out entry);
            // Without a selected incoming or outgoing call, nothing is parked.
            if (handle != 0) pbx.PbxUserParkAsync(null, handle, null);
        }

        private void Disconnect(ISwitchboardActiveCallHandler calls)
        {
            CallEntry entry = calls.GetActiveCallEntry();
            // The entry gives the handle to clear through CallHandleForDisc.
            if (entry != null) pbx.PbxClearAsync(entry.CallHandleForDisc);
        }

        // the two selected incoming calls, or the selected incoming and outgoing call, are connected with each other
        private void ExplicitTransfer()
        {
            int one = 0, two = 0;
            // With fewer than two incoming calls selected, the selected incoming call is joined
            // with the selected outgoing call instead.
            if (inCalls.GetTwoSelectedCallHandles(ref one, ref two) < 2)
            {
                one = inCalls.GetActiveCallHandle();
                two = outCalls.GetActiveCallHandle();
            }
            // Both handles must be non-zero before the transfer is sent.
            if (one != 0 && two != 0) pbx.PbxTransferAsync(one, two);
        }

        // the incoming call to the target of the search screen
        private void BlindTransfer()
        {
            CallEntry entry = inCalls.GetActiveCallEntry();
            if (entry == null || currentSearchHandler == null) return;

            string guid = null, e164 = null, cn = null, h323 = null;
            currentSearchHandler.SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref cn, ref h323);
            // At least one of number, H.323 name or name must be non-empty; the guid lets a busy
            // target get the call parked.
            if (!string.IsNullOrEmpty(e164) || !string.IsNullOrEmpty(h323) || !string.IsNullOrEmpty(cn)) CallRedirectOrPark(entry, guid, cn, e164, h323);
        }

        // the operator hangs up the consultation call and the incoming call goes to its party
        private void HangupTransfer()
        {
            CallEntry entry = inCalls.GetActiveCallEntry();
            CallEntry consultation = outCalls.GetActiveCallEntry();
            if (entry == null || consultation == null) return;

            // The consultation call is cleared first. The incoming call then goes to the
            // consultation's number, and with no guid it is always redirected and never parked.
            pbx.PbxClearAsync(consultation.call_handle);
            CallRedirectOrPark(entry, null, null, consultation.E164, consultation.H323);
        }

        private void Mute()
        {
            bool onHold = false;
            CallEntry entry;
            int handle = ActiveCall(ref onHold, out entry);
            // The microphone is switched to the opposite of the last reported mute state.
            if (handle != 0) pbx.PbxUserRcAsync(handle, (int)(isMuted ? IPBXUserRc.FTY_REMOTE_CONTROL_MIC_ON : IPBXUserRc.FTY_REMOTE_CONTROL_MIC_OFF));
        }

        // toggles the recording button of the selected incoming call
        private void RecordCall()
        {
            ActiveCallInEntry entry = inCalls.GetActiveCallEntry() as ActiveCallInEntry;
            // Only an incoming entry has the recording button; nothing happens for outgoing calls.
            if (entry != null) entry.RecordingChecked = !entry.RecordingChecked;
        }

        /// <summary>
        /// Runs the action of a shortcut; false where it found nothing to act on.
        /// </summary>
        internal bool ProcessShortcut(Shortcuts.ActionType action)
        {
            // Help works even before there is a PBX connection; every other action needs one and
            // needs the operator's user.
            if (action == Shortcuts.ActionType.Help)
            {
                ToggleHelp();
                return true;
            }
            if (pbx == null || mainUser == null) return false;

            switch (action)
            {
                case Shortcuts.ActionType.Connect: Connect(0); break;
                case Shortcuts.ActionType.Connect1:
                case Shortcuts.ActionType.Connect2:
                case Shortcuts.ActionType.Connect3:
                case Shortcuts.ActionType.Connect4:
                case Shortcuts.ActionType.Connect5:
                case Shortcuts.ActionType.Connect6:
                case Shortcuts.ActionType.Connect7:
                case Shortcuts.ActionType.Connect8:
                // The index is the action's distance from Connect in the enum.
                case Shortcuts.ActionType.Connect9: Connect(action - Shortcuts.ActionType.Connect); break;
                case Shortcuts.ActionType.BlindTransfer: BlindTransfer(); break;
                case Shortcuts.ActionType.HangupTransfer: HangupTransfer(); break;
                case Shortcuts.ActionType.DiscIncoming: Disconnect(inCalls); break;
                case Shortcuts.ActionType.DiscOutgoing: Disconnect(outCalls); break;
                case Shortcuts.ActionType.Park: Park(); break;
                // The parked calls screen decides whether it found a call to unpark.
                case Shortcuts.ActionType.UnPark: return parkedCalls.ProcessShortcut(action);
                case Shortcuts.ActionType.ExplicitTransfer: ExplicitTransfer(); break;
                case Shortcuts.ActionType.HoldRetrieveInOut:
                case Shortcuts.ActionType.HoldRetrieveInOut_Alternative1: HoldRetrieve(); break;
                case Shortcuts.ActionType.SendMessage: SendMessage(); break;
                case Shortcuts.ActionType.ToggleSearchDest: ToggleSearch(); break;
                case Shortcuts.ActionType.ToggleToBLF: BusyField_Executed(); break;
                // Actions not listed here report false, so the key is not marked as handled.
                default: return false;
            }
            return true;
        }

        private void Window1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // the keys are the call's on the main screen; F1 everywhere
            Shortcuts.ActionType action = shortcuts.TestKeyInput(Keyboard.Modifiers, e.Key);
            // Away from the main screen, only Help is acted on.
            if (_currentScreen != ISwitchboardScreen.Main && action != Shortcuts.ActionType.Help) return;
            // Keys typed into a text box stay with it. A key is marked handled only when
            // ProcessShortcut acted on it.
            if (action != Shortcuts.ActionType.Unknown && !(e.OriginalSource is TextBox) && ProcessShortcut(action))
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Shortcut: {0}", action);
                e.Handled = true;
            }
        }

        private void CallCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is marked handled even where no PBX connection lets it act.
            e.Handled = true;
            if (pbx == null || mainUser == null) return;
            if (Tracer.traceToBuf) Tracer.WriteLine("CMD: {0}", ((RoutedUICommand)e.Command).Name);

            // Convert.ToInt32 turns a null parameter into 0, so a ConnectN without a parameter
            // acts like Connect.
            if (e.Command == SwitchboardCommands.Connect) ProcessShortcut(Shortcuts.ActionType.Connect);
            else if (e.Command == SwitchboardCommands.ConnectN) Connect(Convert.ToInt32(e.Parameter));
            else if (e.Command == SwitchboardCommands.BlindTransfer) ProcessShortcut(Shortcuts.ActionType.BlindTransfer);
            else if (e.Command == SwitchboardCommands.HangupTransfer) ProcessShortcut(Shortcuts.ActionType.HangupTransfer);
            else if (e.Command == SwitchboardCommands.DiscIncoming) ProcessShortcut(Shortcuts.ActionType.DiscIncoming);
            else if (e.Command == SwitchboardCommands.DiscOutgoing) ProcessShortcut(Shortcuts.ActionType.DiscOutgoing);
            else if (e.Command == SwitchboardCommands.Park) ProcessShortcut(Shortcuts.ActionType.Park);
            else if (e.Command == SwitchboardCommands.UnPark) ProcessShortcut(Shortcuts.ActionType.UnPark);
            else if (e.Command == SwitchboardCommands.ExplicitTransfer) ProcessShortcut(Shortcuts.ActionType.ExplicitTransfer);
            else if (e.Command == SwitchboardCommands.HoldRetrieveInOut) ProcessShortcut(Shortcuts.ActionType.HoldRetrieveInOut);
            else if (e.Command == SwitchboardCommands.Mute) Mute();
            else if (e.Command == SwitchboardCommands.RecordCall) RecordCall();
            else if (e.Command == SwitchboardCommands.CallCompletion) outCalls.CallCompletionRequest();
            else if (e.Command == SwitchboardCommands.SendMessage) SendMessage();
            else if (e.Command == SwitchboardCommands.ToggleSearch) ToggleSearch();
            else if (e.Command == SwitchboardCommands.BusyField) BusyField_Executed();
            else if (e.Command == SwitchboardCommands.ToggleBFTab) ToggleBFTab_Executed();
        }

        private void Window1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse presses and moves are forwarded to DragDrop, which handles dragging list
            // entries.
            DragDrop.MouseDown(sender, e);
        }

        private void Window1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DragDrop.MouseMove(sender, e);
        }

        #endregion
    }
}
