/*
 * Keeps a call journal for the switchboard's operator view, in a control that feeds the
 * JournalControlViewModel it creates. Live calls come in through JournalAddCall and
 * JournalUpdateCall, which build JournalEntry objects and index them by conference ID in
 * entriesByConfID, so later updates, LDAP results and transfer checks can find the master entry
 * for a call. Any change sets IsDirty, and WriteEntriesToFile saves the master list to
 * swjournal.xml only while that flag is set; ReadEntriesFromFile loads it back. Panel state,
 * layout and column order are persisted separately through WritePersistenceInfo and
 * ReadPersistenceInfo. The remaining handlers turn UI input, drag and drop and routed commands
 * into PBX calls, transfers and view switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

using pelvovo.pbx;
using pelvovo.util;
using pelvovo.ldap;
using System.Xml;
using System.Globalization;

namespace switchboard
{
	public partial class JournalControl : UserControl, IDropHelper
	{
		/// <summary>
		/// Calls shorter than this many seconds are left out of the journal unless they are
		/// outbound or the caller passes noTimeLimit; ReadPersistenceInfo can replace the default
		/// from the "minsec" attribute.
		/// </summary>
		int minSeconds = 3;  // mimimum seconds for a call to be added to journal

		/// <summary>
		/// Set by adding, deleting or erasing entries and cleared by WriteEntriesToFile, so the
		/// journal file is rewritten only after a change.
		/// </summary>
		bool IsDirty;  // to indicate if content changed

		// used for converting list of strings in xml attribute to int indexes for reordering the gridview columns
		GridViewColumnOrderContext listViewCallsColumnContext;

        /// <summary>
        /// Drop context object exposed for the IDropHelper interface; this file only stores and
        /// returns it.
        /// </summary>
        public object dropContext
        {
            get { return _dropContext; }
            set { _dropContext = value; }
        }
        object _dropContext;

		// hash table: confID -> journal entry (the master journal entry of this conf)
		internal Hashtable entriesByConfID;

		// Timer  for BackToMasterList
		DispatcherTimer timerBackToMasterList = null;

		// the view model
		JournalControlViewModel viewModel;

		// main window
		internal ISwitchboardApp swApp;

		// corner radius of grip border
		CornerRadius cornerRadiusUnchecked;
		CornerRadius cornerRadiusChecked;

		/// <summary>
		/// Built in the constructor and filled on demand by JournalControl_ContextMenuOpening.
		/// </summary>
		JournalContextMenu journalContextMenu;

		// controls taken from templates when loaded
		internal ListView listViewCalls;
		/// <summary>
		/// Assigned in the Loaded handlers, so these stay null until their templates have been
		/// realized.
		/// </summary>
		internal ListBox listBoxCalls;
		Border gripBorder;
		internal MySplitButton layoutButton;

		// constructor
		public JournalControl()
		{
			// Loads the XAML; the fields that hold templated controls are filled later by their
			// Loaded handlers.
			InitializeComponent();

			// Starts with room for 300 entries; the Hashtable grows past that as needed.
			entriesByConfID = new Hashtable(300);

			// The "Journal" name is passed to the column order context, which keeps the reorder
			// indexes that WritePersistenceInfo and ReadPersistenceInfo save and restore.
			listViewCallsColumnContext = new GridViewColumnOrderContext("Journal");

			// set swApp
			if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
			{
				// swApp is set only when the main window is a Window1; otherwise it stays null,
				// and the handlers that dereference it expect it to be set.
				swApp = Application.Current.MainWindow as ISwitchboardApp;
			}

			// The view model gets this control, and it also becomes the DataContext below, so
			// bindings and code here share one instance.
			viewModel = new JournalControlViewModel(this);

			// set DataContext
			this.DataContext = viewModel;

			// the context menu
			journalContextMenu = new JournalContextMenu(this);
		}

		// set default persistence info
		internal void SetDefaultPersistenceInfo()
		{
			// After the view model is reset, the stored column reorder indexes are reset as well,
			// so the list view goes back to its default column order.
			viewModel.SetDefaultPersistenceInfo();

            // Reset Layout by rebuilding the Columns List.
            listViewCallsColumnContext.ResetIndexes();
		}

		// raised when the show journal ToggleButton is checked
		private void toggleButton_Checked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			// Checked and Unchecked share Process_Set_toggleButton_, which does nothing until
			// gripBorder has loaded; gripBorder_Loaded then applies the stored state.
			Process_Set_toggleButton_(true);
			swApp.TrySearchSetInputFocus();
		}

		// raised when the show journal ToggleButton is unchecked
		private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			Process_Set_toggleButton_(false);
			swApp.TrySearchSetInputFocus();
		}

		// add a call to journal
		public void JournalAddCall(CallEntry entry, ICall call, bool noStateLimit, bool noTimeLimit)
		{
			// Nothing is logged without a call object, when the entry is marked dontAddToJournal
			// (as RemoveCallEntry does), or when it has no conference ID to index by.
			if (call == null || entry.dontAddToJournal || entry.confID == null)
			{
				return;
			}

			// A journal ID is given once and kept, so later add or update attempts for the same
			// CallEntry see a non-null journalID.
			if (entry.journalID == null)
			{
				entry.journalID = Guid.NewGuid().ToString();
			}

			// add to journal if the call has an e164/h323 OR it is an anonymous call
			bool doJournalAdd = !string.IsNullOrEmpty(call.e164) || !string.IsNullOrEmpty(call.h323);
			// A call with neither an E.164 number nor an H.323 name is journaled only if the entry
			// is marked anonymous.
			if (!doJournalAdd)
			{
				doJournalAdd = entry.IsAnonymous;
			}

			if (doJournalAdd)
			{
				// see if conf already exists in journal. If so return, otherwise continue
				JournalEntry existingEntry = this.JournalEntryLookupByConfID(call.confId);
				// Only the first JournalAddCall for a conference creates a master entry; every
				// later attempt with the same confId returns here.
				if (existingEntry != null)
				{
					return;
				}

				// call has to reach a state beyond Ringing
				if (entry.CallState >= (int)ICallState.CALL_PROC || noStateLimit)
				{
					// call has to have lasted at least minSeconds or is an outbound call
					if (call.outbound || entry.TimeDuration.TotalSeconds >= minSeconds || noTimeLimit)
					{
						// Reaching this point needs a call state of at least CALL_PROC (or
						// noStateLimit) and either an outbound call, noTimeLimit, or a duration of
						// at least minSeconds. With the default of 3, an inbound call that lasted
						// 2 s is skipped, one that lasted 3 s is logged, and an outbound call is
						// logged at any duration.
						JournalEntry masterJournalEntry = new JournalEntry(this.viewModel, JournalEntry.JournalEntryType.CallEntry, entry.journalID, call, entry.Cause, call.e164, call.h323, entry.From, entry.For, entry.Info, entry.highestCallState, call.outbound, entry.IsDivertedCall, entry.TimeStamp, entry.TimeDuration);
						masterJournalEntry.IsAnonymous = entry.IsAnonymous;

						// add to journal lookup
						this.JournalEntryAddToConfIDs(call.confId, masterJournalEntry);

						// if there are offline events associated with this call, add them as sub events
						// where anonymous calls are concerned, there may be not-yet-verified events registered by IDX:
						if (entry.dispatchEvents != null)
						{
							// Each dispatch event becomes an EventEntry sub-entry stamped with
							// DateTime.Now and a zero duration, with the event's target user GUID
							// copied onto it.
							foreach (CallDispatchEvent cde in entry.dispatchEvents.Values)
							{
								JournalEntry ze = new JournalEntry(this.viewModel, JournalEntry.JournalEntryType.EventEntry, null, null, 0, cde.e164, cde.h323, null, null, cde.e.ToString(), 0, false, false, DateTime.Now, TimeSpan.Zero);
								ze.guidTargetUser = cde.guidUser;
								masterJournalEntry.AddSubEntry(ze);
							}
						}
						// add to journal table
						this.viewModel.AddCall(masterJournalEntry);

						// call journal has changed
						IsDirty = true;
					}
				}
			}
		}

		// update an existing call in journal
		public void JournalUpdateCall(CallEntry entry, ICall call)
		{
			// An entry with no journal ID never passed through JournalAddCall, so there is nothing
			// to update.
			if (String.IsNullOrEmpty(entry.journalID))
			{
				return;
			}

			// The lookup uses the CallEntry's confID, while JournalAddCall indexed by call.confId;
			// both need to match for the update to be found.
			JournalEntry masterJournalEntry = this.JournalEntryLookupByConfID(entry.confID);
			if (masterJournalEntry == null)
			{
				return;
			}

			// The master entry takes the new call data first, and only then does the view model
			// decide whether to prepend or remove it.
			masterJournalEntry.JournalUpdateEntry(entry, call);

			viewModel.PrependOrRemove(masterJournalEntry);

			// remove an existing entry
			if (entry.Cause == 26)
			if (entry.CallState >= (int)ICallState.DISC_IN)
			{
				// When Cause is 26, the state is DISC_IN or later and the call never got past
				// ALERT, the journal entry is removed again.
				if (masterJournalEntry.highestCallState <= (int)ICallState.ALERT)
				{
					this.RemoveCallEntry(entry);
				}
			}
		}

		// remove a specific call from journal
		private void RemoveCallEntry(CallEntry entry)
		{
			// RemoveCallEntry is only called from JournalUpdateCall above, after the same
			// journalID and lookup checks have passed there.
			if (String.IsNullOrEmpty(entry.journalID))
			{
				return;
			}

			// The entry leaves the view model but stays in entriesByConfID, so JournalAddCall
			// still finds it by conference ID, and dontAddToJournal also makes it return early.
			JournalEntry existingEntry = this.JournalEntryLookupByConfID(entry.confID);
			if (existingEntry == null)
			{
				return;
			}

			// also don't add anymore to journal
			entry.dontAddToJournal = true;

			// remove from viewmodel
			viewModel.RemoveCall(existingEntry);
		}

		// update an existing call in journal with LDAP information after a reverse lookup
		public void JournalUpdateCall(string confID, SearchResultLdapEntry ldapResult)
		{
			// Overload used after a reverse LDAP lookup; it does nothing for a conference that has
			// no journal entry yet.
			if (String.IsNullOrEmpty(confID))
			{
				return;
			}

			JournalEntry existingEntry = this.JournalEntryLookupByConfID(confID);
			if (existingEntry == null)
			{
				return;
			}

			// The LDAP result is stored on the entry, where JournalLdapEntryByConfID and
			// JournalCopyLDAPEntryToCallEntry can read it.
			existingEntry.JournalUpdateEntry(ldapResult);
		}

		// return a JournalEntry by Conf ID
		public JournalEntry JournalEntryLookupByConfID(string confID)
		{
			// Null or empty IDs return null without touching the Hashtable, so callers can pass
			// unchecked IDs.
			if (String.IsNullOrEmpty(confID))
			{
				return null;
			}

			// The 'as' cast also gives null if the stored value were not a JournalEntry.
			if (entriesByConfID.ContainsKey(confID))
			{
				return entriesByConfID[confID] as JournalEntry;
			}

			return null;
		}

		// return a LDAP result by conf ID
		public SearchResultLdapEntry JournalLdapEntryByConfID(string confID)
		{
			// Returns the LDAP result cached on the journal entry for this conference, or null if
			// there is no entry or no result.
			if (String.IsNullOrEmpty(confID))
			{
				return null;
			}

			if (entriesByConfID.ContainsKey(confID))
			{
				// Uses a hard cast, unlike the lookup above; only JournalEntryAddToConfIDs adds
				// values, and it takes JournalEntry.
				return ((JournalEntry)entriesByConfID[confID]).LdapResult;
			}

			return null;
		}


		// copy a possibly existing LDAP result of this journal entry into a callEntry
		public void JournalCopyLDAPEntryToCallEntry(CallEntry entry, ICall call)
		{
			JournalEntry existingEntry = null;
			// Without a conference ID there is no key to look up, and neither the entry nor the
			// call is changed.
			if (String.IsNullOrEmpty(entry.confID))
			{
				return;
			}

			if (entriesByConfID.ContainsKey(entry.confID))
			{
				existingEntry = entriesByConfID[entry.confID] as JournalEntry;
			}

			if (existingEntry != null && existingEntry.LdapResult != null)
			{
				// The cached LDAP result and its Display text are copied to the new CallEntry and
				// its call, and the call is marked as having had its reverse lookup triggered.
				entry.LdapResult = existingEntry.LdapResult;
				if (entry.LdapResult != null)
				{
					call.display = entry.LdapResult.Display;
					call.isReverseLookupTriggered = true;
				}
			}

		}

		// add an entry to the conf IDs hash
		public void JournalEntryAddToConfIDs(string confID, JournalEntry entry)
		{
			// Null entries and empty IDs are ignored. For a duplicate confID the first entry is
			// kept and later ones are dropped without an error.
			if (entry == null || String.IsNullOrEmpty(confID))
			{
				return;
			}

			if (!entriesByConfID.ContainsKey(confID))
			{
				entriesByConfID.Add(confID, entry);
			}
		}

		// return true if the call has registered soft-transfer events
		public bool JournalVerifySet_IsFallBackCall(CallEntry entry)
		{
			// Sets IsFallBackCall to true when the conference's last event is a transfer, but
			// never sets it to false; JournalVerifyFallBackEvent assigns it both ways.
			JournalEntry journalEntry = JournalEntryLookupByConfID(entry.confID);
			JournalEntry lastEvent = journalEntry != null ? journalEntry.GetLastEvent() : null;

			if (lastEvent != null)
			{
				switch (lastEvent.EventType)
				{
					case CallDispatchEvent.CallDispatchEventType.BlindTransfer:
					case CallDispatchEvent.CallDispatchEventType.Transfer:
						// BlindTransfer and Transfer are the only event types that count; any
						// other last event, or no event at all, returns false.
						entry.IsFallBackCall = true;
						return true;
				}
			}

			return false;
		}

		// enable call details
		public void JournalTryShowDetails(CallEntry entry)
		{
			// Leaves any detail view first, which also cancels the pending return to the master
			// list; details are then shown only for an entry that has sub-entries.
			TimerBackToMasterList_Stop();
			this.viewModel.ShowMasterEntries();

			if (entry == null) return;

			JournalEntry journalEntry = this.JournalEntryLookupByConfID(entry.confID);
			if (journalEntry != null)
			{
				if (journalEntry.HasSubEntries)
				{
					this.viewModel.ShowDetailsForEntry(journalEntry);
				}
			}
		}

		// fill info for saving persistence attributes
		internal void WritePersistenceInfo(XmlDocument doc, XmlNode parent)
		{
			// gui state for journal
			XmlNode journal = doc.CreateNode(XmlNodeType.Element, "guistate", null);

			// Writes one "guistate" element named CallJournal; ReadPersistenceInfo selects it by
			// that name and reads back the same attribute names.
			XmlAttribute attr = doc.CreateAttribute("name");
			attr.Value = "CallJournal";
			journal.Attributes.Append(attr);

			attr = doc.CreateAttribute("expanded");
			// Booleans and ints are written with ToString and read back with bool.Parse and
			// int.Parse.
			attr.Value = this.viewModel.IsCheckedToggleButton.ToString();
			journal.Attributes.Append(attr);

			attr = doc.CreateAttribute("minsec");
			attr.Value = this.minSeconds.ToString();
			journal.Attributes.Append(attr);

			//
			// Layout, ItemTemplate

			attr = doc.CreateAttribute("Layout");
			// The enum name is stored, and ReadPersistenceInfo turns it back into a
			// JournalItemStyle with Enum.Parse.
			attr.Value = this.viewModel.ItemStyle.ToString();
			journal.Attributes.Append(attr);

			// Widths of the five columns in layout 1, written through the helper as attributes.
			Util.WriteAttribute_Double(doc, journal, "Layout1WidthCol1", this.viewModel.Layout1WidthCol1);
			Util.WriteAttribute_Double(doc, journal, "Layout1WidthCol2", this.viewModel.Layout1WidthCol2);
			Util.WriteAttribute_Double(doc, journal, "Layout1WidthCol3", this.viewModel.Layout1WidthCol3);
			Util.WriteAttribute_Double(doc, journal, "Layout1WidthCol4", this.viewModel.Layout1WidthCol4);
			Util.WriteAttribute_Double(doc, journal, "Layout1WidthCol5", this.viewModel.Layout1WidthCol5);

			// Layout, ListBox - Column Reorder Indexes to String
			string strColumnOrder = this.listViewCallsColumnContext.GetColumnOrderIfReordered();
			// GetColumnOrderIfReordered returns null while the default order is in place, so the
			// attribute is only written after the user has reordered columns.
			if (strColumnOrder != null)
			{
				Util.WriteAttribute_Double(doc, journal, "Layout1ColumnIndexes", strColumnOrder);
			}

			// The finished element is added under the caller's parent node.
			parent.AppendChild(journal);
		}

		// read persistence info
		internal void ReadPersistenceInfo(XmlDocument doc)
		{
			// Only the first matching CallJournal element is used; without one, all settings keep
			// their current values.
			XmlNodeList list = doc.SelectNodes("//switchboard/guistates/guistate[@name='CallJournal']");
			if (list != null && list.Count >= 1)
			{
				// the expanded attrib
				foreach (XmlAttribute attr in list[0].Attributes)
				{
					// Each attribute is parsed in its own try block, so one bad value is logged
					// and skipped while the remaining attributes are still applied.
					try
					{
						// "expand" attrib
						if ("expanded".Equals(attr.Name))
						{
							// Setting this only updates the view model; gripBorder_Loaded applies
							// it to the grip border once that has loaded.
							this.viewModel.IsCheckedToggleButton = bool.Parse(attr.Value);
						}
						else if ("minsec".Equals(attr.Name))  // the minsec param
						{
							// A stored value changes the threshold that JournalAddCall uses for
							// later inbound calls.
							this.minSeconds = int.Parse(attr.Value);
						}
						//
						// Layout, Width of Columns, Order of Columns
						//

						// Layout
						else if ("Layout".Equals(attr.Name))
						{
							// An unknown style name makes Enum.Parse throw, which the catch below
							// logs; the previous style is kept.
							this.viewModel.ItemStyle = (JournalControlViewModel.JournalItemStyle)Enum.Parse(typeof(JournalControlViewModel.JournalItemStyle), attr.Value);
						}

						// Width of Columns
						else if ("Layout1WidthCol1".Equals(attr.Name))
						{
							this.viewModel.Layout1WidthCol1 = Util.ReadAttribute_Double(attr.Value);
						}
						else if ("Layout1WidthCol2".Equals(attr.Name))
						{
							this.viewModel.Layout1WidthCol2 = Util.ReadAttribute_Double(attr.Value);
						}
						else if ("Layout1WidthCol3".Equals(attr.Name))
						{
							this.viewModel.Layout1WidthCol3 = Util.ReadAttribute_Double(attr.Value);
						}
						else if ("Layout1WidthCol4".Equals(attr.Name))
						{
							this.viewModel.Layout1WidthCol4 = Util.ReadAttribute_Double(attr.Value);
						}
						else if ("Layout1WidthCol5".Equals(attr.Name))
						{
							this.viewModel.Layout1WidthCol5 = Util.ReadAttribute_Double(attr.Value);
						}

						// Column Reordering
						else if ("Layout1ColumnIndexes".Equals(attr.Name))
						{
							// the attrib will have x Values where x=Columns.Count.
							// each value is an ordered listview column index.
							this.listViewCallsColumnContext.SetColumnOrder(attr.Value);
						}
					}
					catch (Exception e)
					{
						// Failures are logged only when a main window was found; otherwise they
						// are dropped.
						if (swApp != null)
						{
							swApp.GuiLogException("Reading Persistence Info(CallJournal)", e);
						}
					}
				}
			}
		}

		// write journal entry to node in XmlDocument
		XmlNode WriteEntryToNode(XmlDocument doc, JournalEntry entry)
		{
			// Attributes that equal the defaults JournalEntry gets in ReadJournalEntryFromNode
			// (false flags, empty strings, Cause 0, Unknown event) are left out, and the reader's
			// defaults fill them in again.
			XmlNode node = doc.CreateNode(XmlNodeType.Element, "journal-entry", null);

			XmlAttribute attr = doc.CreateAttribute("JeType");
			attr.Value = entry.JeType.ToString();
			node.Attributes.Append(attr);

			// Unknown is the default event type, so only real dispatch events are written.
			if (entry.EventType != CallDispatchEvent.CallDispatchEventType.Unknown)
			{
				attr = doc.CreateAttribute("EventType");
				attr.Value = entry.EventType.ToString();
				node.Attributes.Append(attr);
			}

			if (entry.IsOutbound)
			{
				attr = doc.CreateAttribute("IsOutbound");
				attr.Value = entry.IsOutbound.ToString();
				node.Attributes.Append(attr);
			}

			if (entry.IsAnonymous)
			{
				attr = doc.CreateAttribute("IsAnonymous");
				attr.Value = entry.IsAnonymous.ToString();
				node.Attributes.Append(attr);
			}

			if (entry.IsExternalCall)
			{
				attr = doc.CreateAttribute("IsExternalCall");
				attr.Value = entry.IsExternalCall.ToString();
				node.Attributes.Append(attr);
			}

			if (entry.IsDivertedCall)
			{
				attr = doc.CreateAttribute("IsDivertedCall");
				attr.Value = entry.IsDivertedCall.ToString();
				node.Attributes.Append(attr);
			}

			// CallState, TimeStamp and Duration are always written, whatever their values.
			attr = doc.CreateAttribute("CallState");
			attr.Value = entry.CallState.ToString();
			node.Attributes.Append(attr);

			attr = doc.CreateAttribute("TimeStamp");
			// DateTime.ToString uses the current culture, which is why the reader tries the
			// current culture before the invariant one.
			attr.Value = entry.TimeStamp.ToString();
			node.Attributes.Append(attr);

			attr = doc.CreateAttribute("Duration");
			attr.Value = entry.TimeDuration.ToString();
			node.Attributes.Append(attr);

			if (!String.IsNullOrEmpty(entry.From))
			{
				attr = doc.CreateAttribute("From");
				attr.Value = entry.From.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.For))
			{
				attr = doc.CreateAttribute("For");
				attr.Value = entry.For.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.EntryDisplay))
			{
				attr = doc.CreateAttribute("Display");
				attr.Value = entry.EntryDisplay.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.NameDisplay))
			{
				attr = doc.CreateAttribute("NameDisplay");
				attr.Value = entry.NameDisplay.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.E164))
			{
				attr = doc.CreateAttribute("E164");
				attr.Value = entry.E164.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.H323))
			{
				attr = doc.CreateAttribute("H323");
				attr.Value = entry.H323.ToString();
				node.Attributes.Append(attr);
			}
			if (!String.IsNullOrEmpty(entry.Leg2E164))
			{
				attr = doc.CreateAttribute("Leg2E164");
				attr.Value = entry.Leg2E164.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.Leg2H323))
			{
				attr = doc.CreateAttribute("Leg2H323");
				attr.Value = entry.Leg2H323.ToString();
				node.Attributes.Append(attr);
			}
			if (!String.IsNullOrEmpty(entry.Leg2OrigE164))
			{
				attr = doc.CreateAttribute("Leg2OrigE164");
				attr.Value = entry.Leg2OrigE164.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.Leg2OrigH323))
			{
				attr = doc.CreateAttribute("Leg2OrigH323");
				attr.Value = entry.Leg2OrigH323.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.Leg1E164))
			{
				attr = doc.CreateAttribute("Leg1E164");
				attr.Value = entry.Leg1E164.ToString();
				node.Attributes.Append(attr);
			}

			if (!String.IsNullOrEmpty(entry.Leg1H323))
			{
				attr = doc.CreateAttribute("Leg1H323");
				attr.Value = entry.Leg1H323.ToString();
				node.Attributes.Append(attr);
			}

			// A Cause of zero or less is not written, and the reader's default of 0 stands in for
			// it.
			if (entry.Cause > 0)
			{
				attr = doc.CreateAttribute("Cause");
				attr.Value = entry.Cause.ToString();
				node.Attributes.Append(attr);
			}

			return node;
		}

		// write a journal entry to the journal document
		void WriteEntryToFile(XmlDocument doc, XmlNode entries, JournalEntry entry)
		{
			// The master entry becomes the "journal-entry" element, and its sub-entries become
			// child elements of the same name, one level deep; ReadJournalEntryFromFile reads back
			// exactly that shape.
			XmlNode node = WriteEntryToNode(doc, entry);

			// write sub-entries
			if (entry.subEntries != null && entry.subEntries.Count > 0)
			{
				// enumerate
				IEnumerator iter = entry.subEntries.GetEnumerator();

				while (iter.MoveNext())
				{
					// subEntries is enumerated as dictionary pairs, and the JournalEntry is the
					// value of each pair.
					JournalEntry subEntry = ((DictionaryEntry)iter.Current).Value as JournalEntry;

					XmlNode subNode = WriteEntryToNode(doc, subEntry);
					node.AppendChild(subNode);
				}
			}

			// append
			entries.AppendChild(node);
		}

		// write all entries to file
		internal void WriteEntriesToFile()
		{
			// Nothing is written unless something changed since the last save and a master list
			// exists.
			if (IsDirty && viewModel.masterCalls != null)
			{
				XmlDocument doc = new XmlDocument();

				XmlDeclaration xmldecl;
				// The document written is switchboard > journal-entries > journal-entry, which is
				// the XPath ReadEntriesFromFile selects.
				xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);

				XmlNode root = doc.CreateNode(XmlNodeType.Element, "switchboard", null);
				XmlNode entries = doc.CreateNode(XmlNodeType.Element, "journal-entries", null);

				doc.AppendChild(xmldecl);
				doc.AppendChild(root);
				root.AppendChild(entries);

				foreach (JournalEntry entry in viewModel.masterCalls)
				{
					WriteEntryToFile(doc, entries, entry);
				}

				if (doc.OuterXml != null)
				{
					// Each save rewrites the whole file with the full master list, in masterCalls
					// order.
					UtilFileIO.WriteToApplicationData("swjournal.xml", doc);
				}
				doc.RemoveAll();
			}

			// The flag is cleared even when no file was written, for example when masterCalls is
			// null.
			IsDirty = false;
		}

		// reconstitute a journal entry from node
		JournalEntry ReadJournalEntryFromNode(XmlNode node)
		{
			// Starts from a CallEntry-type entry with empty fields, a null journal ID and
			// DateTime.MinValue, which every attribute found below overrides. Unknown attribute
			// names are ignored, but a malformed bool, int, TimeSpan or enum value throws out of
			// this method.
			JournalEntry entry = new JournalEntry(viewModel, JournalEntry.JournalEntryType.CallEntry, null, null, 0, null, null, null, null, null, 0, false, false, DateTime.MinValue, TimeSpan.Zero);
			foreach (XmlAttribute attr in node.Attributes)
			{
				if ("IsOutbound".Equals(attr.Name))
				{
					entry.IsOutbound = Boolean.Parse(attr.Value);
				}
				else if ("IsAnonymous".Equals(attr.Name))
				{
					entry.IsAnonymous = Boolean.Parse(attr.Value);
				}
				else if ("IsExternalCall".Equals(attr.Name))
				{
					entry.IsExternalCall = Boolean.Parse(attr.Value);
				}
				else if ("IsDivertedCall".Equals(attr.Name))
				{
					entry.IsDivertedCall = Boolean.Parse(attr.Value);
				}
				else if ("CallState".Equals(attr.Name))
				{
					entry.CallState = int.Parse(attr.Value);
				}
				else if ("TimeStamp".Equals(attr.Name))
				{
					DateTime ts;
					// The current culture is tried first to match how TimeStamp was written, then
					// the invariant culture; if both fail the timestamp stays DateTime.MinValue
					// instead of throwing.
					if (DateTime.TryParse(attr.Value, out ts) || DateTime.TryParse(attr.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out ts))
					{
						entry.TimeStamp = ts;
					}
				}
				else if ("Duration".Equals(attr.Name))
				{
					// Duration was written with TimeSpan.ToString, for example "00:01:05", and
					// TimeSpan.Parse reads that form back.
					entry.TimeDuration = TimeSpan.Parse(attr.Value);
				}
				else if ("From".Equals(attr.Name))
				{
					entry.From = attr.Value;
				}
				else if ("For".Equals(attr.Name))
				{
					entry.For = attr.Value;
				}
				else if ("Display".Equals(attr.Name))
				{
					entry.EntryDisplay = attr.Value;
				}
				else if ("NameDisplay".Equals(attr.Name))
				{
					entry.NameDisplay = attr.Value;
				}
				else if ("E164".Equals(attr.Name))
				{
					entry.E164 = attr.Value;
				}
				else if ("H323".Equals(attr.Name))
				{
					entry.H323 = attr.Value;
				}
				else if ("Leg2E164".Equals(attr.Name))
				{
					entry.Leg2E164 = attr.Value;
				}
				else if ("Leg2H323".Equals(attr.Name))
				{
					entry.Leg2H323 = attr.Value;
				}
				else if ("Leg2OrigE164".Equals(attr.Name))
				{
					entry.Leg2OrigE164 = attr.Value;
				}
				else if ("Leg2OrigH323".Equals(attr.Name))
				{
					entry.Leg2OrigH323 = attr.Value;
				}
				else if ("Leg1E164".Equals(attr.Name))
				{
					entry.Leg1E164 = attr.Value;
				}
				else if ("Leg1H323".Equals(attr.Name))
				{
					entry.Leg1H323 = attr.Value;
				}
				else if ("Cause".Equals(attr.Name))
				{
					entry.Cause = int.Parse(attr.Value);
				}
				else if ("JeType".Equals(attr.Name))
				{
					entry.JeType = (JournalEntry.JournalEntryType)Enum.Parse(typeof(JournalEntry.JournalEntryType), attr.Value);
				}
				else if ("EventType".Equals(attr.Name))
				{
					entry.EventType = (CallDispatchEvent.CallDispatchEventType)Enum.Parse(typeof(CallDispatchEvent.CallDispatchEventType), attr.Value);
				}
			}
			// The combined E.164:H.323 text is worked out once all attributes are known, so it
			// covers both numbers whatever order they were read in.
			entry.E164H323Display = entry.GetDisplay_E164ColonH323();
			// When no Display was saved, the name display is used, then the H.323 name, then the
			// combined number text. For example, an entry with only E164 shows the combined value.
			if (String.IsNullOrEmpty(entry.EntryDisplay))
			{
				if (!String.IsNullOrEmpty(entry.NameDisplay))
				{
					entry.EntryDisplay = entry.NameDisplay;
				}
				else if (!String.IsNullOrEmpty(entry.H323))
				{
					entry.EntryDisplay = entry.H323;
				}
				else
				{
					entry.EntryDisplay = entry.E164H323Display;
				}
			}

			return entry;
		}

		// reconstitute a journal entry from file, including sub-entries
		JournalEntry ReadJournalEntryFromFile(XmlNode node)
		{
			// Every child node is read as a sub-entry, and any children of those are not visited.
			JournalEntry masterEntry = this.ReadJournalEntryFromNode(node);

			// Only element children are expected here, because WriteEntryToFile appends nothing
			// else under an entry.
			foreach (XmlNode subNode in node.ChildNodes)
			{
				JournalEntry subEntry = this.ReadJournalEntryFromNode(subNode);
				masterEntry.AddSubEntry(subEntry);
			}

			return masterEntry;
		}

		// read all entries from file
		internal void ReadEntriesFromFile()
		{
			// Entries loaded here are not added to entriesByConfID by this method, and their
			// journal ID stays null.
			XmlDocument doc = UtilFileIO.ReadFromApplicationData("swjournal.xml");
			XmlNodeList list = doc.SelectNodes("//switchboard/journal-entries/journal-entry");

			// An empty or missing journal leaves the existing masterCalls as they are, rather than
			// replacing them with an empty list.
			if (list != null && list.Count >= 1)
			{
				JournalEntries entries = new JournalEntries();

				foreach (XmlNode node in list)
				{
					JournalEntry entry = ReadJournalEntryFromFile(node);
					entries.Add(entry);
				}

				// The whole master list is swapped at once, so the view model gets one new
				// collection.
				this.viewModel.masterCalls = entries;
			}

			// Called in every case, so the master view is shown even when nothing was loaded.
			this.viewModel.ShowMasterEntries();
		}
		#region Drag And Drop

        // Called from JournalControl, DropHelper interface
        public void DragDrop_PerformDrop(object data)
        {
            // Dropped data other than a CallEntry wrapped in DragDropData is ignored, as is any
            // drop without a PBX connection.
            DragDropData ddd = data as DragDropData;
            CallEntry cai = ddd != null ? ddd.data as CallEntry : null;

            // Selected SimpleUser and its parked call to Drop-Target. [ Indirect transfer ]
            if (cai != null && swApp != null && swApp.pbx != null)
            {
                // Exact type checks are used, so subclasses of these entry types do not match.
                // Inbound, waiting-queue and parked calls may always be dropped, and outbound
                // calls only while connected.
                bool permitted = false;

                // only for active calles
                if (typeof(ActiveCallInEntry) == ddd.data.GetType() || typeof(WQCallEntry) == ddd.data.GetType() || typeof(ParkedCallEntry) == ddd.data.GetType())
                {
                    permitted = true;
                }
                else if (typeof(ActiveCallOutEntry) == ddd.data.GetType() && cai != null && cai.CallState == (int)ICallState.CONNECT)
                {
                    permitted = true;
                }

                // The target is the journal entry selected during drag-over (see
                // journalItem_DragOver), and the call is redirected to its E.164 number.
                if (permitted)
                {
                    JournalEntry selectedJournal = this.viewModel.SelectedItem as JournalEntry;
                    if (selectedJournal != null)
                    {
                        // Only the E.164 number is passed as the destination; the H.323 name of
                        // the selected entry is not used here.
                        swApp.CallRedirectOrPark(cai, null, null, selectedJournal.E164, null);
                    }

                    this.swApp.TrySearchSetInputFocus();
                }
            }

        }

        // Called from JournalControl, DropHelper interface
        public bool DragDrop_IsDroppable(object data, ref string dragTip)
        {
            // Applies the same type and state rules as DragDrop_PerformDrop, and also needs the
            // selected entry to have an E.164 number before it offers the drop.
            DragDropData ddd = data as DragDropData;
            if (ddd != null && ddd.data != null)
            {
                bool permitted = false;

                if (typeof(ActiveCallInEntry) == ddd.data.GetType() || typeof(WQCallEntry) == ddd.data.GetType() || typeof(ParkedCallEntry) == ddd.data.GetType())
                {
                    permitted = true;
                }
                else if (typeof(ActiveCallOutEntry) == ddd.data.GetType())
                {
                    CallEntry cai = ddd.data as CallEntry;

                    // An outbound call counts only once its state is exactly CONNECT.
                    if (cai != null && cai.CallState == (int)ICallState.CONNECT)
                    {
                        permitted = true;
                    }
                }

                if (permitted)
                {
                    JournalEntry selectedJournal = this.viewModel.SelectedItem as JournalEntry;
                    if (selectedJournal != null && selectedJournal.E164 != null)
                    {
                        // The tip is the localized blind-transfer text plus ". <Destination>:
                        // <number>", with the selected entry's E.164 number.
                        dragTip = ResMan.GetString("strTipDragBlindTransfer");
                        dragTip += String.Format(". {0}: {1}", ResMan.GetString("strDestination"), selectedJournal.E164);
                        return true;
                    }
                }
            }

            return false;
        }
		#endregion

		//
		// Call Action
		//
		private void DoubleClickAction(bool no_cf)
		{
			// Shared by double-click, Space and the context menu Call item: it dials the selected
			// entry from the main user.
			JournalEntry entry = viewModel.SelectedItem as JournalEntry;

			if (entry != null && swApp.mainUser != null)
			{
				// Entries with neither an E.164 number nor an H.323 name are not dialed, but input
				// focus still goes back to search.
				if (!String.IsNullOrEmpty(entry.E164) || !String.IsNullOrEmpty(entry.H323))
				{
					// no_cf is passed through to the PBX call, and the context menu sets it from
					// its PARAM-CallNoCF parameter.
					swApp.pbx.PbxCallAsync(swApp.mainUser.handle, null, entry.E164, entry.H323, no_cf);
				}
			}

			swApp.TrySearchSetInputFocus();
		}
		#region The Pull ToggleButton
		// Process ToggleButton Checked.
		private void Process_toggleButton_Checked()
		{
			// The grip's current corners are saved so that unchecking can put them back.
			cornerRadiusUnchecked = gripBorder.CornerRadius;
			// CornerRadius is a struct, so this is a copy; zeroing its right corners below does
			// not touch the border until it is assigned.
			cornerRadiusChecked = gripBorder.CornerRadius;
			// Squares off the right-hand corners while the journal panel is shown next to the
			// grip.
			cornerRadiusChecked.BottomRight = 0.0;
			cornerRadiusChecked.TopRight = 0.0;

			// show the journal border
			viewModel.JournalBorderVisibility = Visibility.Visible;

			// The squared corners are applied only after the journal border has been made visible.
			gripBorder.CornerRadius = cornerRadiusChecked;
		}

		// Process ToggleButton Unchecked.
		private void Process_toggleButton_Unchecked()
		{
			// hide the journal border
			viewModel.JournalBorderVisibility = Visibility.Collapsed;

			// Restores the corners saved at the last check; before any check they are the default
			// CornerRadius.
			gripBorder.CornerRadius = cornerRadiusUnchecked;
		}

		internal void Process_Set_toggleButton_(bool isChecked)
		{
			// a state read before the grip is loaded is applied by gripBorder_Loaded
			if (gripBorder == null) return;
			// Shared by the toggle handlers and gripBorder_Loaded, so the state is applied the
			// same way on load and on user toggle.
			if (isChecked)
			{
				Process_toggleButton_Checked();
			}
			else
			{
				Process_toggleButton_Unchecked();
			}
		}

		#endregion

		internal void TimerBackToMasterList_Start()
		{
			// The timer is created once and then reused; later starts only restart it.
			if (timerBackToMasterList == null)
			{
				timerBackToMasterList = new DispatcherTimer();
				timerBackToMasterList.Tick += new EventHandler(TimerBackToMasterList_Tick);
				// 30000 ms, so the detail view goes back to the master list after 30 seconds.
				timerBackToMasterList.Interval = new TimeSpan(0, 0, 0, 0, 30000);
			}

			// Restarting a running DispatcherTimer starts the interval again, so each start pushes
			// the switch back by a full 30 seconds.
			timerBackToMasterList.Start();
		}

		internal void TimerBackToMasterList_Stop()
		{
			// Safe to call before the timer has ever been started, because a null timer is
			// skipped.
			if (timerBackToMasterList != null)
			{
				timerBackToMasterList.Stop();
			}
		}

        private void TimerBackToMasterList_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first so that a tick fires once, unless the timer is deliberately
                // restarted below.
                TimerBackToMasterList_Stop();

                // is mouse over, dragging, or not?
                if( IsMouseOver || DragDrop.IsDragging())
                {
                    // While the pointer is over the control or a drag is in progress, the switch
                    // is put off for another full interval.
                    TimerBackToMasterList_Start();
                    return;
                }
                // Any exception while switching views is swallowed, so a failed tick does not
                // propagate from the timer.
                viewModel.ShowMasterEntries();
            }
            catch
            {
            }
        }
		//
		// this call had some call duration
		public bool JournalVerifyFallBackEvent(CallEntry entry)
		{
			// Unlike JournalVerifySet_IsFallBackCall, this also resets IsFallBackCall to false
			// when no transfer event is found.
			entry.IsFallBackCall = JournalGuessTransferEvent(entry);
			return entry.IsFallBackCall;
		}

		// determine if this call is registered as some sort of transfer
		public bool JournalGuessTransferEvent(CallEntry entry)
		{
			// Only the last event of the conference's master entry is checked, so an earlier
			// transfer followed by another event type gives false.
			JournalEntry journalEntry = JournalEntryLookupByConfID(entry.confID);
			JournalEntry lastEvent = journalEntry != null ? journalEntry.GetLastEvent() : null;

			if (lastEvent != null)
			{
				switch (lastEvent.EventType)
				{
					case CallDispatchEvent.CallDispatchEventType.BlindTransfer:
					case CallDispatchEvent.CallDispatchEventType.Transfer:
						return true;
				}
			}

			return false;
		}

		//
		// Layout
		int szItemStyle = Enum.GetValues(typeof(JournalControlViewModel.JournalItemStyle)).Length;
		private void allCallsButton_Checked(object sender, RoutedEventArgs e)
		{
			// Each filter button replaces the visible master list with the matching subset of the
			// same masterCalls.
			viewModel.ShowFilteredMasterEntries(JournalEntries.JournalFilter.ShowAll);
			swApp.TrySearchSetInputFocus();
		}

		private void inAlertCallsButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.ShowFilteredMasterEntries(JournalEntries.JournalFilter.ShowInboundAlert);
			swApp.TrySearchSetInputFocus();
		}

		private void inConnectCallsButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.ShowFilteredMasterEntries(JournalEntries.JournalFilter.ShowInboundConnect);
			swApp.TrySearchSetInputFocus();
		}

		private void outCallsButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.ShowFilteredMasterEntries(JournalEntries.JournalFilter.ShowOutbound);
			swApp.TrySearchSetInputFocus();
		}

		#region Drag Support
		private void journalItem_DragEnter(object sender, DragEventArgs e)
		{
			// Drag events on journal items are passed to the shared DragDrop helper with this
			// control as the drop target.
			DragDrop.DragEnter(this, sender, e);
		}

		private void journalItem_DragLeave(object sender, DragEventArgs e)
		{
			DragDrop.DragLeave(sender, e);
		}

		private void journalItem_DragOver(object sender, DragEventArgs e)
		{
			// Auto select
            ListBoxItem tail = DragDrop.HitTestHelper_FindAncestor(listBoxCalls, typeof(ListBoxItem), null) as ListBoxItem;
            // Both item templates are hit-tested; when a list view item is found, it wins over a
            // list box item.
            ListViewItem alt = DragDrop.HitTestHelper_FindAncestor(listViewCalls, typeof(ListViewItem), null) as ListViewItem;
			JournalEntry journalEntry = tail != null ? tail.DataContext as JournalEntry : null;
			// Whichever item is under the pointer becomes the selection, so the drop target
			// follows the pointer during a drag.
			journalEntry = alt != null ? alt.DataContext as JournalEntry : journalEntry;

			// SelectedItem is written only when it changes, which avoids re-raising selection
			// changes on every DragOver.
			if (journalEntry != null && (viewModel.SelectedItem != journalEntry))
			{
				viewModel.SelectedItem = journalEntry;
			}

			// to Drag-Drop Helper
			DragDrop.DragOver(this, e);
		}

		private void journalItem_Drop(object sender, DragEventArgs e)
		{
			// The helper calls back into DragDrop_PerformDrop through the IDropHelper interface.
			DragDrop.Drop(this, e);
		}
		#endregion
		#region Call or Delete a Journal ItemWpf

		private void JournalItemContextMenu_Call_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;
			string param = menu != null ? menu.CommandParameter as string : null;

			// The command parameter text is searched for PARAM-CallNoCF; without a parameter the
			// call is placed normally.
			bool no_cf = param != null ? param.Contains("PARAM-CallNoCF") : false;
			DoubleClickAction(no_cf);

			e.Handled = true;
		}

		private void JournalItemContextMenu_Delete_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;
			JournalEntry myEntry = menu != null ? menu.DataContext as JournalEntry : null;

			if (myEntry != null)
			{
				// Removes the entry from masterCalls only; it stays in entriesByConfID, so later
				// adds for that conference are still skipped.
				this.viewModel.masterCalls.Remove(myEntry);
				IsDirty = true;
			}

			e.Handled = true;

			swApp.TrySearchSetInputFocus();
		}

		//
		// Call Action and Enable Detail Button Clicked
		//

		// show the details of a journal ItemWpf
		private void ButtonDetailsClick(object sender, RoutedEventArgs e)
		{
			// The button's DataContext is the journal entry of the row that was clicked, which
			// need not be the selected item.
			Button source = sender as Button;
			JournalEntry journalEntry = source != null ? source.DataContext as JournalEntry : null;

			if (journalEntry != null)
			{
				// Showing details does not start the return timer here;
				// TimerBackToMasterList_Start is called from outside this file.
				this.viewModel.ShowDetailsForEntry(journalEntry);
			}

			e.Handled = true;
			swApp.TrySearchSetInputFocus();
		}

		// show the master list of calls
		private void ButtonMasterClick(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			// Stops the timer so that it cannot fire again after the user has already gone back to
			// the master list.
			TimerBackToMasterList_Stop();
			this.viewModel.ShowMasterEntries();
			swApp.TrySearchSetInputFocus();
		}

		//  Double Click on A Journal item
		private void listBoxCalls_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            // Finds the item under the pointer, so double-clicks on empty space or the scrollbar
            // do nothing.
            ListBoxItem tail = DragDrop.HitTestHelper_FindAncestor(sender as ListBox, typeof(ListBoxItem), null) as ListBoxItem;

			if (tail != null)
			{
				// Dials only when the clicked item is also the selected one.
				if (tail.DataContext == viewModel.SelectedItem)
				{
					DoubleClickAction(false);
				}
			}
		}

		//  Key Press on A Journal item
		private void listBoxCalls_KeyDown(object sender, KeyEventArgs e)
		{
			// Shift, Ctrl or Alt with Space is passed on unhandled.
			if (Keyboard.Modifiers != ModifierKeys.None) return;

			Key key = e.Key;
			switch (key)
			{
				// Space dials the selected entry without the no-forward option; other keys go on
				// unhandled.
				case Key.Space:
					DoubleClickAction(false);
					e.Handled = true;
					break;

				default:
					break;
			}
		}
		#endregion

		//  Called when list is realized
		private void ListBoxCallsLoaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			// The templated list box is captured here for hit-testing in the drag and double-click
			// handlers.
			listBoxCalls = sender as ListBox;
		}

		private void ListView1_Loaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			listViewCalls = sender as ListView;

			// The column order context needs the realized list view before it can reorder columns.
			listViewCallsColumnContext.SetListLiew(listViewCalls);
		}

		//
		// Call Action
		private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            ListViewItem item = DragDrop.HitTestHelper_FindAncestor(sender as ListView, typeof(ListViewItem), null) as ListViewItem;

			if (item != null)
			{
				if (item.DataContext == viewModel.SelectedItem)
				{
					DoubleClickAction(false);
				}
			}
		}

		#region Whole List Actions

		// called when the gripper is loaded
		private void gripBorder_Loaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			// Stores the grip and applies the toggle state saved or read earlier, which
			// Process_Set_toggleButton_ skipped while gripBorder was null.
			gripBorder = sender as Border;
			// This is where a state set by ReadPersistenceInfo before loading reaches the UI.
			Process_Set_toggleButton_(this.viewModel.IsCheckedToggleButton);
		}

		//  Called when clearing all calls
		private void eraseButton_Click(object sender, RoutedEventArgs e)
		{
			// Clears the calls the view model currently shows, then marks the journal changed so
			// the next save writes the result.
			viewModel.ClearVisibleCalls();
			IsDirty = true;

			swApp.TrySearchSetInputFocus();
		}

		//
		// Layout
		private void layoutButton_Loaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			layoutButton = sender as MySplitButton;
			// Runs the ItemStyle setter again with its current value, now that layoutButton has
			// been captured.
			this.viewModel.ItemStyle = this.viewModel.ItemStyle;
		}

		private void layoutButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			// Cycles to the next style and wraps around. This relies on the enum values being 0 to
			// n-1. For example, with two styles, value 1 becomes (1 + 1) % 2 = 0.
			int value = (int)this.viewModel.ItemStyle;
			value = (value + 1) % szItemStyle;
			this.viewModel.ItemStyle = (JournalControlViewModel.JournalItemStyle)value;

			swApp.TrySearchSetInputFocus();
		}

		// Layout0
		private void layout0_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			// Chooses the narrow layout with several rows per entry directly instead of cycling.
			this.viewModel.ItemStyle = JournalControlViewModel.JournalItemStyle.NarrowMultiRows;

			swApp.TrySearchSetInputFocus();
		}

		// Layout1
		private void layout1_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			this.viewModel.ItemStyle = JournalControlViewModel.JournalItemStyle.WideOneRow;

			swApp.TrySearchSetInputFocus();
		}
		#endregion
		
		//
		private void journal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A left-button release anywhere on the journal gives keyboard focus back to the
			// search box.
			e.Handled = true;
			swApp.TrySearchSetInputFocus();
		}

		#region Command Bindings

		//  Command Processor
		private void JournalCmd_Command_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			// The parameter is a ';'-separated list of flags and key=value tokens; at least two
			// tokens are needed, so a single token does nothing.
			string param = e.Parameter as String;

			string guid = null;
			string e164 = null;
			string h323 = null;
			string email = null;
			string subject = null;
			string body = null;

			bool details = false;
			bool call = false;
			bool call_no_cf = false;
			bool email_externe = false;
			bool email_interne = false;

			// Logs the raw parameter when the tracer is writing to its buffer.
			if (Tracer.traceToBuf) Tracer.WriteLine("CMD: JournalCmd: param='{0}'", param != null ? param : "");

			if (param != null)
			{
				JournalEntry journalEntry = null;

				// Tokens are matched with Contains, so a key can sit anywhere in a token, and
				// Replace removes the key wherever it appears in that token.
				string[] split = param.Split(';');

				if (split != null && split.Length >= 2)
				{
					// Parsing
					for (int i = 0; i < split.Length; i++)
					{
						// For example, "guid=abc;PARAM-ShowDetails" gives guid "abc" and details =
						// true.
						if (split[i].Contains("guid="))
						{
							guid = split[i].Replace("guid=", "");
						}
						else if (split[i].Contains("PARAM-ShowDetails"))
						{
							details = true;
						}
						else if (split[i].Contains("PARAM-CallNoCF"))
						{
							call_no_cf = true;
						}
						else if (split[i].Contains("PARAM-Call"))
						{
							// Reached only by tokens without PARAM-CallNoCF: that branch is tested
							// first, and "PARAM-CallNoCF" itself contains "PARAM-Call".
							call = true;
						}
						else if (split[i].Contains("PARAM-EMAIL-EXTERN"))
						{
							email_externe = true; // Send EMail
						}
						else if (split[i].Contains("PARAM-EMAIL-INTERN"))// Send EMail Intern
						{
							email_interne = true;
						}
						else if (split[i].Contains("e164="))
						{
							e164 = split[i].Replace("e164=", "");
						}
						else if (split[i].Contains("h323="))
						{
							h323 = split[i].Replace("h323=", "");
						}
						else if (split[i].Contains("email="))
						{
							email = split[i].Replace("email=", "");
						}
						else if (split[i].Contains("subject="))
						{
							subject = split[i].Replace("subject=", "");
						}
						else if (split[i].Contains("body="))
						{
							body = split[i].Replace("body=", "");
						}
					} 

					// Process
					if (!String.IsNullOrEmpty(guid))
					{
						// The guid value is used as the conference ID key in entriesByConfID.
						journalEntry = this.JournalEntryLookupByConfID(guid);
					}

					if (journalEntry != null)
					{
						// Showing details ends the command early: no call is placed, no mail is
						// opened and focus is not moved to search.
						if (details && journalEntry != null)
						{
							this.viewModel.ShowDetailsForEntry(journalEntry);
							return;
						}
					}

					if (call || call_no_cf) // place the call
					{
						// If both PARAM-Call and PARAM-CallNoCF are present, the call is placed
						// once with the no-forward option set.
						if ((e164 != null || h323 != null) && swApp.mainUser != null)
						{
							swApp.pbx.PbxCallAsync(swApp.mainUser.handle, null, e164, h323, call_no_cf);
						}
					}

					if (email_externe || email_interne )
					{
						if (email != null)
						{
							// Both the external and internal email flags build the same mailto URI
							// from the address plus the subject and body query string.
							string uri = "mailto:" + email + Util.QueryStringForMail(subject, body);
							swApp.WebClick(uri);
						}
					}
				}
			}

			// Reached on every path except the details early return.
			swApp.TrySearchSetInputFocus();
		}

		private void JournalControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Marked handled so the default menu does not open; JournalContextMenu builds the menu
			// instead.
			e.Handled = true;

			// Act
			journalContextMenu.Populate_ContextMenu(sender, e);
		}
		#endregion
	}
}
