/*
 * Builds the right-click menu for a call row and refills it for the call's state each time it is
 * shown. The constructor creates one MenuItem for each non-null command target and binds it to a
 * SwitchboardCommands command. A null target means that entry is never created and never offered.
 * Populate_ContextMenu attaches the one shared ContextMenu to the clicked element and clears it.
 * It then adds a disabled caller header and a separator, picks the entries that fit the call's
 * CallState, and opens the menu. The menu, header and items are reused for every call, so each
 * showing rebuilds the item list from scratch.
 */
namespace switchboard
{
    using System.Windows;
    using System.Windows.Controls;
    using pelvovo.util;

    /// <summary>
    /// ConctextMenu for Calls
    /// </summary>
    internal class CallContextMenu
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="cmdTargetConnect"></param>
        /// <param name="cmdTargetJournal"></param>
        /// <param name="cmdTargetPark"></param>
        /// <param name="cmdTargetDisconnect"></param>
        /// <param name="cmdTargetHold"></param>
        /// <param name="cmdTargetUnPark"></param>
        /// <param name="cmdTargetPickup"></param>
        public CallContextMenu(IInputElement cmdTargetConnect, IInputElement cmdTargetJournal, IInputElement cmdTargetPark, IInputElement cmdTargetDisconnect, IInputElement cmdTargetHold, IInputElement cmdTargetUnPark, IInputElement cmdTargetPickup)
        {
            // One menu instance serves every element passed to Populate_ContextMenu; it is
            // reassigned and cleared there, not recreated.
            this.contextMenu = new ContextMenu();

            // Entry: Caller
            this.entry_headerItem = new MenuItem();
            // The header only labels the menu with the caller and must not be clickable, so it is
            // disabled and drawn smaller.
            this.entry_headerItem.IsEnabled = false;
            this.entry_headerItem.FontSize = 10;
            this.entry_headerSeparator = new Separator();

            // Each block below follows the same rule: an item exists only when its command target
            // was supplied, and Populate_ContextMenu checks the field for null before adding it.
            if (cmdTargetConnect != null)
            {
                // Entry: Connect
                this.entry_connectItem = new MenuItem();
                this.entry_connectItem.Header = ResMan.GetString("strMenuItemConnectCall");
                this.entry_connectItem.Command = SwitchboardCommands.Connect;
                this.entry_connectItem.CommandTarget = cmdTargetConnect;
            }
            if (cmdTargetJournal != null)
            {
                // Entry: Journal Details
                this.entry_journalItem = new MenuItem();
                this.entry_journalItem.Header = ResMan.GetString("strMenuItemJournalDetailsForCall");
                this.entry_journalItem.Command = SwitchboardCommands.JournalCmd;
                this.entry_journalItem.CommandTarget = cmdTargetJournal;
            }
            if (cmdTargetPark != null)
            {
                // Entry: Park
                this.entry_parkItem = new MenuItem();
                this.entry_parkItem.Header = ResMan.GetString("strMenuItemParkCall");
                this.entry_parkItem.Command = SwitchboardCommands.Park;
                this.entry_parkItem.CommandTarget = cmdTargetPark;
            }
            if (cmdTargetUnPark != null)
            {
                // Entry: UnPark
                this.entry_unparkItem = new MenuItem();
                this.entry_unparkItem.Header = ResMan.GetString("strMenuItemUnParkCall");
                this.entry_unparkItem.Command = SwitchboardCommands.UnPark;
                this.entry_unparkItem.CommandTarget = cmdTargetUnPark;
            }
            if (cmdTargetDisconnect != null)
            {
                // Entry: Disconnect
                this.entry_disconnectItem = new MenuItem();
                this.entry_disconnectItem.Header = ResMan.GetString("strMenuItemDisconnectCall");
                this.entry_disconnectItem.Command = SwitchboardCommands.DiscIncoming;
                this.entry_disconnectItem.CommandTarget = cmdTargetDisconnect;
            }
            if (cmdTargetHold != null)
            {
                // Entry: Hold
                this.entry_holdItem = new MenuItem();
                this.entry_holdItem.Header = ResMan.GetString("strMenuItemHoldRetrieveCall");
                // One entry serves both hold and retrieve through the HoldRetrieveInOut command.
                this.entry_holdItem.Command = SwitchboardCommands.HoldRetrieveInOut;
                this.entry_holdItem.CommandTarget = cmdTargetHold;
            }
            if (cmdTargetPickup != null)
            {
                // Entry: Pickup
                this.entry_pickupItem = new MenuItem();
                this.entry_pickupItem.Header = ResMan.GetString("strMenuItemPickupCall");
                this.entry_pickupItem.Command = SwitchboardCommands.Pickup;
                this.entry_pickupItem.CommandTarget = cmdTargetPickup;
            }
        }

        internal void Populate_ContextMenu(FrameworkElement fe, CallEntry entry)
        {
            // Without an element to attach to or a call to describe, nothing is shown and the
            // element's current menu is left as it was.
            if (fe == null || entry == null)
            {
                return;
            }
            fe.ContextMenu = this.contextMenu;
            // Clearing first drops the items added for the previous call, so the reused items are
            // not added twice.
            fe.ContextMenu.Items.Clear();

            // The caller text goes into a fresh TextBlock so it is shown literally; a plain string
            // header in a WPF menu item treats an underscore as an access-key marker.
            TextBlock tb = new TextBlock();
            tb.Text = entry.From;
            this.entry_headerItem.Header = tb;
            fe.ContextMenu.Items.Add(this.entry_headerItem);
            fe.ContextMenu.Items.Add(this.entry_headerSeparator);

            // States are compared by their numeric ICallState values, so Connect is offered only
            // to calls whose state value is below CONNECT.
            if((this.entry_connectItem != null) && (entry.CallState < (int)pelvovo.pbx.ICallState.CONNECT))
            {
                fe.ContextMenu.Items.Add(this.entry_connectItem);
            }

            // Pickup is offered in every call state.
            if(this.entry_pickupItem != null)
            {
                fe.ContextMenu.Items.Add(this.entry_pickupItem);
            }

            if(this.entry_journalItem != null)
            {
                // Journal details need the journal control itself to look up the call; if the
                // target is some other element, the entry is skipped.
                JournalControl jnl = this.entry_journalItem.CommandTarget as JournalControl;
                if(jnl != null)
                {
                    JournalEntry journalEntry = jnl.JournalEntryLookupByConfID(entry.confID);
                    // Only calls whose journal entry exists and has sub-entries get the details
                    // item; for example, confID "c7" yields the parameter
                    // "PARAM-ShowDetails;guid=c7".
                    if ((journalEntry != null) && journalEntry.HasSubEntries)
                    {
                        // The parameter is rewritten for each call because the same menu item is
                        // reused for all of them.
                        this.entry_journalItem.CommandParameter = string.Format("PARAM-ShowDetails;guid={0}", entry.confID);
                        fe.ContextMenu.Items.Add(this.entry_journalItem);
                    }
                }
            }

            // Park and Disconnect appear for any state value below DISC_IN.
            if(entry.CallState < (int)pelvovo.pbx.ICallState.DISC_IN)
            {
                if(this.entry_parkItem != null)
                {
                    fe.ContextMenu.Items.Add(this.entry_parkItem);
                }
                if(this.entry_disconnectItem != null)
                {
                    fe.ContextMenu.Items.Add(this.entry_disconnectItem);
                }
            }
            // Hold/retrieve and unpark are offered while the call is connected.
            if(entry.CallState == (int)pelvovo.pbx.ICallState.CONNECT)
            {
                if(this.entry_holdItem != null)
                {
                    fe.ContextMenu.Items.Add(this.entry_holdItem);
                }
                if(this.entry_unparkItem != null)
                {
                    fe.ContextMenu.Items.Add(this.entry_unparkItem);
                }
            }

            // Parked calls also get unpark; CONNECT and PARKED are separate values, so unpark is
            // added at most once.
            if((entry.CallState == (int)pelvovo.pbx.ICallState.PARKED)
                && (this.entry_unparkItem != null))
            {
                fe.ContextMenu.Items.Add(this.entry_unparkItem);
            }

            // The menu opens here, as soon as its content is built.
            fe.ContextMenu.IsOpen = true;
        }

        #region fields
        /// <summary>
        /// An entry field stays null when its command target was null in the constructor.
        /// </summary>
        private ContextMenu contextMenu;
        private MenuItem entry_headerItem;
        private Separator entry_headerSeparator;
        private MenuItem entry_connectItem;
        private MenuItem entry_journalItem;
        private MenuItem entry_parkItem;
        private MenuItem entry_unparkItem;
        private MenuItem entry_disconnectItem;
        private MenuItem entry_holdItem;
        private MenuItem entry_pickupItem;
        #endregion fields
    }
}
