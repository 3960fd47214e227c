/*
 * Builds and opens a right-click menu for journal rows, reusing one ContextMenu and one set of
 * MenuItem objects on every click. Populate_ContextMenu takes the JournalEntry bound to the
 * clicked element, attaches the shared menu to it, empties it, and has
 * Populate_ContextMenu_JournalEntry refill it. The menu gets a disabled header, call items whose
 * parameters carry e164 and h323, and mail items whose parameters carry an address, subject and
 * body. Every item sends SwitchboardCommands.JournalCmd with its parameter string to the
 * JournalControl.
 */
using pelvovo.pbx;
using pelvovo.util;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace switchboard {
	internal class JournalContextMenu {
		/// <summary>
		/// A single menu is shared by every journal row; Populate_ContextMenu moves it onto the
		/// clicked element and empties it before each fill.
		/// </summary>
		private ContextMenu contextMenu;
		private JournalControl journalControl;
		
		private MenuItem entry_headerItem;
		private MenuItem entry_callItem;
		private MenuItem entry_callItem_Call;
		private MenuItem entry_callItem_CallNoCF;
		private MenuItem entry_callItem_EmailExtern;
		private MenuItem entry_callItem_EmailIntern;

		private EnumToLocalizedStringConverter conv = new EnumToLocalizedStringConverter();

		public JournalContextMenu(JournalControl journalControl) {
			// Journal

			this.journalControl = journalControl;

			contextMenu = new ContextMenu();

			entry_headerItem = new MenuItem();
			entry_headerItem.IsEnabled = false;
			entry_headerItem.FontSize = 10;

			entry_callItem = new MenuItem();
			entry_callItem.Header = ResMan.GetString("strMenuItemCall");

			entry_callItem_Call = new MenuItem();
			entry_callItem_Call.Header = ResMan.GetString("strMenuItemCall_DoubleClick");
			entry_callItem_Call.Command = SwitchboardCommands.JournalCmd;
			entry_callItem_Call.CommandTarget = journalControl;
			entry_callItem.Items.Add(entry_callItem_Call);

			entry_callItem_CallNoCF = new MenuItem();
			entry_callItem_CallNoCF.Header = ResMan.GetString("strMenuItemCallNoCF");
			entry_callItem_CallNoCF.Command = SwitchboardCommands.JournalCmd;
			entry_callItem_CallNoCF.CommandTarget = journalControl;
			entry_callItem.Items.Add(entry_callItem_CallNoCF);
		

			entry_callItem_EmailExtern = new MenuItem();
			entry_callItem_EmailExtern.Header = ResMan.GetString("strTipSendMessageEmail");
			
			entry_callItem_EmailIntern = new MenuItem();
			entry_callItem_EmailIntern.Header = ResMan.GetString("strTipSendMessageEmail");
		}

		public void Populate_ContextMenu(object sender, ContextMenuEventArgs e) {
			// right-click in Journal

			FrameworkElement fe = e.OriginalSource as FrameworkElement;

			// Clicks on elements that are not FrameworkElements, or are not bound to a
			// JournalEntry, leave the menu untouched and unopened.
			JournalEntry je = fe?.DataContext as JournalEntry;
			if (je == null) {
				return;
			}

			fe.ContextMenu = contextMenu;
			fe.ContextMenu.Items.Clear();

			Populate_ContextMenu_JournalEntry(je);

			if (fe.ContextMenu.Items != null && fe.ContextMenu.Items.Count > 0) {
				fe.ContextMenu.IsOpen = true;
			}
		}

		private void Populate_ContextMenu_JournalEntry(JournalEntry je) {
			TextBlock header = new TextBlock();
			
			bool addCallFunctions = false;

			string emailExtern = null;
			string emailIntern = null;

			// Counts the headers to show; it stays 0 for an event entry whose event is not a
			// transfer, and then nothing is added.
			int addItems = 0;

			string eventType;

			string title = null;
			string body = null;
			string e164CallBack = null;

			switch (je.JeType) {
				case JournalEntry.JournalEntryType.CallEntryClone:
				case JournalEntry.JournalEntryType.CallEntry: {
					// call

					addCallFunctions = true;

					if (!je.IsOutbound && je.LdapResult != null && !string.IsNullOrEmpty(je.LdapResult.Detail_mail) && je.LdapResult.Detail_mail.Contains("@")) {
						// email extern:
						// - for external callers read from directory service
						emailExtern = je.LdapResult.Detail_mail;
					}

					addItems++; //call header
					header.Text = je.EntryDisplay;

				}
				break;

				case JournalEntry.JournalEntryType.EventEntry: {
					// event

					eventType = conv.Convert(je.EventType, typeof(string), null, CultureInfo.CurrentCulture) as string;

					header.Text = eventType;
					if (je.E164H323Display != null) {
						header.Text = header.Text + " " + je.E164H323Display;
					}

				}
				break;
			}

			// EventType is checked separately from JeType, so a call entry whose event is a
			// transfer counts two headers but still gets one call submenu.
			switch (je.EventType) {
				case CallDispatchEvent.CallDispatchEventType.BlindTransfer:
				case CallDispatchEvent.CallDispatchEventType.Transfer: {
					// transfer

					addCallFunctions = true;

					addItems++; //transfer header

					// email intern:
					// - for transfers, if email domain is known

					if (!string.IsNullOrEmpty(journalControl.swApp.emailDomain) && !string.IsNullOrEmpty(je.H323)) {
						// The internal address is the entry's h323 name joined to the configured
						// mail domain with @.
						emailIntern = string.Format("{0}@{1}", je.H323, journalControl.swApp.emailDomain);
					}
				}
				break;
			}

			if (0 == addItems) {
				return;
			}

			entry_headerItem.Header = header;
			contextMenu.Items.Add(entry_headerItem);
			contextMenu.Items.Add(new Separator());

			if (addCallFunctions) {
				entry_callItem.Items.Clear();

				// With e164 123 and h323 desk, the parameter becomes
				// PARAM-Call;e164=123;h323=desk; a null value is formatted as empty text.
				entry_callItem_Call.CommandParameter = string.Format("PARAM-Call;e164={0};h323={1}", je.E164, je.H323);
				entry_callItem_CallNoCF.CommandParameter = string.Format("PARAM-CallNoCF;e164={0};h323={1}", je.E164, je.H323);
				entry_callItem.Items.Add(entry_callItem_Call);
				entry_callItem.Items.Add(entry_callItem_CallNoCF);

				contextMenu.Items.Add(entry_callItem);
			}

			// The mail items are reused, so their children from the previous fill are removed even
			// when those items are not shown this time.
			entry_callItem_EmailExtern.Items.Clear();
			entry_callItem_EmailIntern.Items.Clear();

			string optional = null;

			if (emailExtern != null) {

				// title is still null here, so the external mail always gets the URL-encoded
				// default subject, and body stays null, which leaves body= empty.
				if (string.IsNullOrEmpty(title))
					title = title = Util.UrlEncodeSparse(ResMan.GetString("strEmailSubjectDefault"));

				optional += ";subject=" + title;
				optional += ";body=" + body;

				AddItem(entry_callItem_EmailExtern, string.Format("PARAM-EMAIL-EXTERN;email={0}{1}", emailExtern, optional), emailExtern);
				contextMenu.Items.Add(entry_callItem_EmailExtern);
			}

			if (emailIntern != null) {

				// Subject and body are added only when the entry has a parent entry and the
				// application fills them from that call.
				if (Message_FromCall(je, ref title, ref body, ref e164CallBack)) {
					optional += ";subject=" + title;
					optional += ";body=" + body;
				}

				AddItem(entry_callItem_EmailIntern, string.Format("PARAM-EMAIL-INTERN;email={0}{1}", emailIntern, optional), emailIntern);
				contextMenu.Items.Add(entry_callItem_EmailIntern);
			}
		}

		/// <summary>
		/// Adds one child item whose header shows the address and whose command sends the parameter
		/// to the JournalControl.
		/// </summary>
		private void AddItem(MenuItem parent, object parameter, string header) {
			MenuItem item = new MenuItem();

			item.Command = SwitchboardCommands.JournalCmd;

			TextBlock cmHeader = new TextBlock();
			cmHeader.Text = header;
			item.Header = cmHeader;

			item.CommandTarget = journalControl;
			item.CommandParameter = parameter;
			parent.Items.Add(item);
		}

		/// <summary>
		/// Returns false and leaves the ref values unchanged when the entry has no parent;
		/// otherwise the application builds them from the parent call.
		/// </summary>
		public bool Message_FromCall(JournalEntry je, ref string title, ref string body, ref string e164CallBack) {

			if (je.parentEntry == null) {
				return false;
			}

			return journalControl.swApp.MailtoURLMessage_FromCall(je.parentEntry, ref title, ref body, ref e164CallBack);
		}
	}
}
