/*
 * Keeps a bounded history of missed and connected calls, copying each call's journal type, numbers
 * and incoming time into a list node and mirroring every insertion and removal to the GUI. Add
 * routes a call by journal type and evicts the head, the earliest added entry, once a list holds
 * MAX entries; Clear empties both lists. The gui field must be set before Add or Clear runs, since
 * both call into it.
 */
using System;
using pelvovo.util;

namespace pelvovo.pbx {
	class JournalListEntry : dlist_node, IJournalEntry {
		public IJournalType p_type;
		public object p_app_context;
		public DateTime p_act_in;
		public string p_e164;
		public string p_h323;
		private bool p_outbound;

		public IJournalType type { get { return p_type; } set { p_type = value; } }
		public object app_context { get { return p_app_context; } set { p_app_context = value; } }
		public DateTime act_in { get { return p_act_in; } set { p_act_in = value; } }
		public string e164 { get { return p_e164; } set { p_e164 = value; } }
		public string h323 { get { return p_h323; } set { p_h323 = value; } }
		public bool outbound { get { return p_outbound; } set { p_outbound = value; } }

		internal JournalListEntry (ICall call) {
			// The cast requires the call's "act-in" context value to be a DateTime.
			this.act_in = (DateTime)call.application_context_get_as ("act-in", typeof (DateTime));
			this.type = call.journal_type;
			this.e164 = call.e164;
			this.h323 = call.h323;
			this.outbound = call.outbound;
		}

		internal void clear() {
			this.app_context = null;
			this.e164 = null;
			this.h323 = null;
		}

	}

	internal class Journal {
		internal IPbxGui gui;
		private dlist list_missed = new dlist ();
		private dlist list_connected = new dlist ();
		internal int MAX = 100;

		internal Journal () {
		}

		private void clear_list (dlist dl) {
			for (JournalListEntry entry = (JournalListEntry)dl.get_head (); entry != null; entry = (JournalListEntry)entry.go_next ()) {
				gui.GuiRemoveJournalEntry (entry);
				entry.clear ();
			}
			dl.Clear();
		}

		internal void Clear() {
			clear_list (list_missed);
			clear_list (list_connected);
		}

		internal void Add (ICall call) {
			JournalListEntry entry;
			dlist dl;

			switch (call.journal_type) {
				case IJournalType.CONNECTED:
					dl = list_connected;
					break;
				case IJournalType.MISSED:
					dl = list_missed;
					break;
				// NONE and DISPATCHED calls are not journaled.
				default:
					return;
			}
			// With MAX at 100, adding a 101st entry first drops the head, so the count stays at
			// 100.
			if (dl.get_count() >= MAX) {
				entry = (JournalListEntry)dl.get_head ();
				gui.GuiRemoveJournalEntry (entry);
				entry.clear ();
				dl.remove(entry);
			}
			entry = new JournalListEntry (call);
			dl.add_tail (entry);
			gui.GuiAddJournalEntry (entry);
		}

	}
}
