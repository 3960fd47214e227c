/*
 * Builds and shows the right-click menu for items on a busy-field canvas. It reuses one
 * ContextMenu and a fixed set of MenuItem objects that are created once in the constructor.
 * Populate_ContextMenu attaches that menu to the clicked element, empties it and fills it in three
 * passes: an entry section for a BFEntryControl, a call section for a BFShortcutControl that has a
 * destination, and a field section that is always added. Each command item targets the owning
 * BFCanvasControl and carries a string parameter for its handler. The group submenu is filled only
 * when it opens, from the canvas's group database.
 */
using System;
using System.Text;
using System.Windows.Controls;
using pelvovo.util;
using System.Windows.Input;
using System.Windows;

namespace switchboard
{
    class BFContextMenu
    {
        /// <summary>
        /// Owning canvas. It supplies the selection, group data and tabs, and it is the
        /// CommandTarget of every item, so routed commands start at the canvas and not at whichever
        /// element has focus.
        /// </summary>
        private BFCanvasControl bfControl;
        /// <summary>
        /// A single menu shared by every element this object populates; it is emptied and refilled
        /// on each right-click.
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// Disabled, small-font title row shared by the entry and shortcut sections; its Header is
        /// replaced with the clicked item's name on each open.
        /// </summary>
        private MenuItem entry_headerItem;
        private MenuItem entry_callItem;
        private MenuItem entry_callItem_Call;
        private MenuItem entry_callItem_CallNoCF;
        private MenuItem entry_detailsItem;

        /// <summary>
        /// Field items are built once; the move, edit, select and sort parents get fresh child
        /// items on every open.
        /// </summary>
        private MenuItem field_headerItem;
        private MenuItem field_addLabelItem;
        private MenuItem field_addShortcutItem;
        private MenuItem field_moveItem;
        private MenuItem field_editItem;
        private MenuItem field_selectItem;
        private MenuItem field_sortItem;
        private Separator field_separatorItem;

        private Style myMenuItemStyle1;

        public BFContextMenu(BFCanvasControl bfControl)
        {
            this.bfControl = bfControl;
            this.contextMenu = new ContextMenu();

            // FindResource searches the canvas, its ancestors and the application resources and
            // throws if the key is absent, while 'as' gives null for a value that is not a Style.
            this.myMenuItemStyle1 = this.bfControl.FindResource("MyMenuItemStyle1") as Style;

            this.entry_headerItem = new MenuItem();
            this.entry_headerItem.IsEnabled = false;
            this.entry_headerItem.FontSize = 10;

            this.entry_callItem = new MenuItem();
            this.entry_callItem.Header = ResMan.GetString("strMenuItemCall");

            this.entry_callItem_Call = new MenuItem();
            this.entry_callItem_Call.Header = ResMan.GetString("strMenuItemCall_DoubleClick");
            // Call, call-without-CF and details all use BFEntryCmd; only their CommandParameter,
            // set on each open, tells the handler which action and which entry is meant.
            this.entry_callItem_Call.Command = SwitchboardCommands.BFEntryCmd;
            this.entry_callItem_Call.CommandTarget = this.bfControl;
            this.entry_callItem.Items.Add(this.entry_callItem_Call);

            this.entry_callItem_CallNoCF = new MenuItem();
            this.entry_callItem_CallNoCF.Header = ResMan.GetString("strMenuItemCallNoCF");
            this.entry_callItem_CallNoCF.Command = SwitchboardCommands.BFEntryCmd;
            this.entry_callItem_CallNoCF.CommandTarget = this.bfControl;
            this.entry_callItem.Items.Add(this.entry_callItem_CallNoCF);

            this.entry_detailsItem = new MenuItem();
            this.entry_detailsItem.Header = ResMan.GetString("strMenuItemDetails");
            this.entry_detailsItem.Command = SwitchboardCommands.BFEntryCmd;
            this.entry_detailsItem.CommandTarget = this.bfControl;

            this.field_headerItem = new MenuItem();
            this.field_headerItem.IsEnabled = false;
            this.field_headerItem.FontSize = 10;

            this.field_headerItem.Header = ResMan.GetString("strLabelField");

            this.field_separatorItem = new Separator();

            this.field_addLabelItem = new MenuItem();
            this.field_addLabelItem.Header = ResMan.GetString("strMenuItemAddLabel");
            this.field_addLabelItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            // Both add items share the AddItem command and differ only by their fixed parameter
            // string.
            this.field_addLabelItem.Command = SwitchboardCommands.AddItem;
            this.field_addLabelItem.CommandParameter = "PARAM-AddLabel";
            this.field_addLabelItem.CommandTarget = this.bfControl;
            this.field_addLabelItem.Icon = Util.ImageFromImageName("MenuItemLabel.png");

            this.field_addShortcutItem = new MenuItem();
            this.field_addShortcutItem.Header = ResMan.GetString("strMenuItemAddShortcut");
            this.field_addShortcutItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            this.field_addShortcutItem.Command = SwitchboardCommands.AddItem;
            this.field_addShortcutItem.CommandParameter = "PARAM-AddShortcut";
            this.field_addShortcutItem.CommandTarget = this.bfControl;
            this.field_addShortcutItem.Icon = Util.ImageFromImageName("MenuItemShortcut.png");

            // These four parents have no command of their own; their children are created in
            // Populate_ContextMenu_Field.
            this.field_moveItem = new MenuItem();
            this.field_moveItem.Header = ResMan.GetString("strMenuItemMove");
            this.field_moveItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);

            this.field_editItem = new MenuItem();
            this.field_editItem.Header = ResMan.GetString("strMenuItemEdit");
            this.field_editItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);

            this.field_selectItem = new MenuItem();
            this.field_selectItem.Header = ResMan.GetString("strMenuItemSelect");
            this.field_selectItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);

            this.field_sortItem = new MenuItem();
            this.field_sortItem.Header = ResMan.GetString("strMenuItemSort");
            this.field_sortItem.Margin = new System.Windows.Thickness(2, 2, 2, 2);
        }

        /// <summary>
        /// Entry point for each right-click; it does nothing for null. The three passes must run in
        /// this order, because the field pass counts the items added before it to choose its header
        /// margin.
        /// </summary>
        internal void Populate_ContextMenu(FrameworkElement fe)
        {
            if (fe == null)
            {
                return;
            }

            fe.ContextMenu = this.contextMenu;
            // Emptying first removes the previous element's items, so the reused MenuItems are not
            // added a second time.
            fe.ContextMenu.Items.Clear();

            this.Populate_ContextMenu_BFEntry(fe);
            this.Populate_ContextMenu_BFShortcut(fe);
            this.Populate_ContextMenu_Field(fe);

            // The menu is opened only after it is fully built.
            fe.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Adds a title, the call submenu and details for one entry. It is skipped when more than
        /// one item is selected, so per-entry actions never apply to a multi-selection; with zero
        /// or one item selected it uses the clicked entry.
        /// </summary>
        private void Populate_ContextMenu_BFEntry(FrameworkElement fe)
        {
            BFEntryControl bfEC = fe as BFEntryControl;
            if (bfEC == null)
            {
                return;
            }

            if (this.bfControl.selection.Count > 1)
            {
                return;
            }

            // A TextBlock header shows the name exactly as written, while a plain string header
            // would treat underscores as access keys.
            TextBlock header = new TextBlock();
            header.Text = bfEC.viewModel.BFEntry.Display;
            this.entry_headerItem.Header = header;
            fe.ContextMenu.Items.Add(this.entry_headerItem);
            fe.ContextMenu.Items.Add(new Separator());

            this.entry_callItem.Items.Clear();

            // The parameter encodes the action and the entry id; for example, guid abc gives
            // "PARAM-Call;guid=abc".
            this.entry_callItem_Call.CommandParameter = String.Format("PARAM-Call;guid={0}", bfEC.viewModel.BFEntry.guid);
            this.entry_callItem_CallNoCF.CommandParameter = String.Format("PARAM-CallNoCF;guid={0}", bfEC.viewModel.BFEntry.guid);

            this.entry_callItem.Items.Add(this.entry_callItem_Call);
            this.entry_callItem.Items.Add(this.entry_callItem_CallNoCF);
            fe.ContextMenu.Items.Add(this.entry_callItem);

            this.entry_detailsItem.CommandParameter = String.Format("PARAM-Details;guid={0}", bfEC.viewModel.BFEntry.guid);
            fe.ContextMenu.Items.Add(this.entry_detailsItem);
        }

        /// <summary>
        /// Same layout as the entry section, but keyed by destination instead of guid and without a
        /// details item. It is skipped when the control has no Dest or when several items are
        /// selected.
        /// </summary>
        private void Populate_ContextMenu_BFShortcut(FrameworkElement fe)
        {
            string dest = null;
            BFShortcutControl shortcut = fe as BFShortcutControl;
            dest = shortcut != null ? shortcut.viewModel.Dest : null;
            if (shortcut == null || dest == null)
            {
                return;
            }

            if (this.bfControl.selection.Count > 1)
            {
                return;
            }

            TextBlock header = new TextBlock();
            header.Text = shortcut.viewModel.Name;
            this.entry_headerItem.Header = header;
            fe.ContextMenu.Items.Add(this.entry_headerItem);
            fe.ContextMenu.Items.Add(new Separator());

            this.entry_callItem.Items.Clear();
            // For example, a dest of "+100" gives "PARAM-Call;e164=+100".
            this.entry_callItem_Call.CommandParameter = String.Format("PARAM-Call;e164={0}", dest);
            this.entry_callItem_CallNoCF.CommandParameter = String.Format("PARAM-CallNoCF;e164={0}", dest);
            this.entry_callItem.Items.Add(this.entry_callItem_Call);
            this.entry_callItem.Items.Add(this.entry_callItem_CallNoCF);
            fe.ContextMenu.Items.Add(this.entry_callItem);
        }

        /// <summary>
        /// The field section is always added. The add items appear only when nothing is selected
        /// and the canvas allows a label; move, sort and delete appear only when something is
        /// selected; select-all always appears, plus a group submenu when the group database has
        /// members.
        /// </summary>
        private void Populate_ContextMenu_Field(FrameworkElement fe)
        {
            this.field_moveItem.Items.Clear();
            this.field_selectItem.Items.Clear();
            this.field_editItem.Items.Clear();
            this.field_sortItem.Items.Clear();

            // A top margin of 20 separates the field header from an entry or shortcut section
            // above it; with nothing above, there is no gap.
            if (fe.ContextMenu.Items.Count > 0)
            {
                this.field_headerItem.Margin = new System.Windows.Thickness(0, 20, 0, 0);
            }
            else
            {
                this.field_headerItem.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
            fe.ContextMenu.Items.Add(this.field_headerItem);
            fe.ContextMenu.Items.Add(this.field_separatorItem);

            if (((this.bfControl.selection.Count == 0) && this.bfControl.CanAddLabel()) == true)
            {
                fe.ContextMenu.Items.Add(this.field_addLabelItem);
                fe.ContextMenu.Items.Add(this.field_addShortcutItem);
            }

            if (this.bfControl.selection.Count > 0)
            {
                // One move target per other tab, with the tab name as both header and parameter. A
                // null result leaves out the move menu, while an empty array still adds it with no
                // children.
                BFCanvasControl[] otherTabs = this.bfControl.parent.bfTabs.GetTabsExceptSelf(this.bfControl.tabEntry.TabName);
                if (otherTabs != null)
                {
                    foreach (BFCanvasControl c in otherTabs)
                    {
                        this.AddMenuItem(this.field_moveItem, c.tabEntry.TabName, SwitchboardCommands.MoveBFEntries, c.tabEntry.TabName);
                    }
                    fe.ContextMenu.Items.Add(this.field_moveItem);
                }

                this.AddMenuItem(this.field_sortItem, ResMan.GetString("strMenuItemDisplayName"), SwitchboardCommands.Sort, "PARAM_DisplayName");
                this.AddMenuItem(this.field_sortItem, ResMan.GetString("strMenuItemNumber"), SwitchboardCommands.Sort, "PARAM_Number");
                fe.ContextMenu.Items.Add(this.field_sortItem);

                this.AddMenuItem(this.field_editItem, ResMan.GetString("strMenuItemDelete"), SwitchboardCommands.EditBFEntries, "PARAM_Delete");
                fe.ContextMenu.Items.Add(this.field_editItem);
            }

            this.AddMenuItem(this.field_selectItem, ResMan.GetString("strMenuItemAll"), SwitchboardCommands.SelectBFEntries, "PARAM_SelectAll");
            {
                MenuItem mi;
                // The group item gets a placeholder Separator so that WPF treats it as a submenu
                // and raises SubmenuOpened; the real group list is built when it opens. The item
                // is new on each populate, so its handler is attached only once.
                if (this.bfControl.groupDB.memberCount > 0)
                {
                    mi = this.AddMenuItem(this.field_selectItem, ResMan.GetString("strMenuItemGroup"), SwitchboardCommands.SelectBFEntries, "PARAM_SelectGroup");
                    mi.SubmenuOpened += new RoutedEventHandler(Groups_Opened);
                    mi.Items.Add(new Separator());
                }
                fe.ContextMenu.Items.Add(this.field_selectItem);
            }
        }

        /// <summary>
        /// Creates a child item that targets the canvas, appends it to root and returns it so the
        /// caller can attach handlers.
        /// </summary>
        private MenuItem AddMenuItem(MenuItem root, object header, ICommand command, object commendParameter)
        {
            MenuItem mi = new MenuItem();
            mi.Header = header;
            mi.CommandTarget = this.bfControl;
            mi.Command = command;
            mi.CommandParameter = commendParameter;

            root.Items.Add(mi);

            return mi;
        }

        private void Groups_Opened(object sender, EventArgs e)
        {
            this.Populated_Groups_Menu(sender,e);
        }

        /// <summary>
        /// Rebuilds the group submenu on every opening from groupDB.groups, so it shows the current
        /// groups. The leading Separator keeps the submenu non-empty when there are no groups. Each
        /// group item's parameter is "PARAM_SelectGroup;" plus the group name, for example
        /// "PARAM_SelectGroup;Sales".
        /// </summary>
        private void Populated_Groups_Menu(object sender, EventArgs e)
        {
            MenuItem root = sender as MenuItem;
            if (root == null)
            {
                return;
            }
            root.Items.Clear();
            root.Items.Add(new Separator());

            foreach (BFGroupDBEntry group in this.bfControl.groupDB.groups.Values)
            {
                this.AddMenuItem(root, group.Name, SwitchboardCommands.selectBFEntries, "PARAM_SelectGroup" + ";" + group.Name);
            }
        }
    }
}
