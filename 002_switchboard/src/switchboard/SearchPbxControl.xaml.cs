/*
 * Drives a PBX user search panel. Each keystroke in the search box is split into an optional
 * location, an optional group and search text. That input becomes an asynchronous user lookup, or
 * a synchronous full-text index or group-member query, and the answers arrive through the Gui*
 * callbacks that fill viewModel.SearchResults. A counter in searchContext tags every name or
 * number search so that late answers for an older query are dropped, while separate counters tag
 * the call-list and diversion queries of each entry. Two DispatcherTimers keep shown results live:
 * one re-queries every listed user, the other re-fetches the calls of the selected entry.
 * Messaging, drag-and-drop transfers and the dial preview resolve their target through
 * SwSearchGetTargetForOutgoingCall, while double-click dialing, presence and call-forward edits
 * act on the selected entry directly.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;

using pelvovo.util;
using pelvovo.idx;
using pelvovo.pbx;


namespace switchboard {
    public partial class SearchPbxControl : UserControl, ISwitchboardSearchHandler, IDropHelper, ISwitchBoardUserInfoHandler {


        /// <summary>
        /// InitializeComponent must run first because Startup reads and sets named elements created
        /// from the XAML, such as borderDetails.
        /// </summary>
        public SearchPbxControl() {
            InitializeComponent();
            Startup();
        }
        private void sendButton_Click(object sender, RoutedEventArgs e) {

            // SendMessageFromDialog returns true only when a message was handed to the PBX; on
            // false the panel stays open so the text or selection can be corrected.
            if (SendMessageFromDialog()) {
                CloseMessageDialog();
            }
        }
        private void borderDetails_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // When the details pane stops being visible, the message panel is collapsed and the
            // activity popup closed, so neither is left showing for an entry that is no longer
            // displayed.
            if (Visibility.Visible != borderDetails.Visibility) {
                borderDetailsSendMessage.Visibility = Visibility.Collapsed;
                CloseActivities();
            }
        }
        private void listBoxSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            // The details pane uses Hidden rather than Collapsed when nothing is selected, so it
            // keeps its layout space. Any selection change also collapses the message panel,
            // recomputes the dial preview from the new selection and requests calls, which starts
            // or stops the calls timer.
            if (viewModel.SearchResults.SelectedItem != null) {
                borderDetails.Visibility = Visibility.Visible;
            } else {
                borderDetails.Visibility = Visibility.Hidden;
            }
            borderDetailsSendMessage.Visibility = Visibility.Collapsed;
            UpdateDialTargetPreview();
            GetCallsForSelected();
            // Keeps a selection made by arrow keys or paging visible in the list.
            if (viewModel.SearchResults.SelectedItem != null) {
                listBoxSearchResult.ScrollIntoView(viewModel.SearchResults.SelectedItem);
            }
        }
        private void txtToSend_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // e.NewValue is boxed, so its type is checked before the cast. On becoming visible the
            // box takes focus and its previous text is cleared, so each opening of the panel
            // starts empty.
            if (typeof(bool) == e.NewValue.GetType() && (bool)(e.NewValue)) {

                TextBox txtBox = sender as TextBox;
                Visibility vis = txtBox.Visibility;
                if (Visibility.Visible == vis) {
                    txtBox.Focus();
                    txtBox.Text = null;
                }
            }
        }
        private void txtToSend_TextChanged(object sender, TextChangedEventArgs e) {
            if (textBoxMessageSend != null) {
                textBoxMessageSend = (TextBox)sender;
            }
        }
        /// <summary>
        /// Caches the callback text box for SendMessageFromDialog; the field stays null until the
        /// first edit in that box.
        /// </summary>
        private void txtCallback_TextChanged(object sender, TextChangedEventArgs e) {
            textBoxCallback = (TextBox)sender;
        }
        private void messageCancelButton_Click(object sender, RoutedEventArgs e) {
            CancelMessageDialog();
        }
        /// <summary>
        /// Escape inside the message box cancels without sending and keeps the search results.
        /// </summary>
        private void txtToSend_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
            case Key.Escape:
                CancelMessageDialog();
                break;
            }
        }
        /// <summary>
        /// Only key events raised by the search box are forwarded, and any exception from the
        /// forwarded handler is swallowed here so it does not leave the input event.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e) {
            try {
                if (sender.Equals(searchTextBox)) {
                    searchTextBox_KeyUp(sender, e);
                }
            } catch {
            }
        }
        private void OnKeyDown(object sender, KeyEventArgs e) {
            try {
                if (sender.Equals(searchTextBox)) {
                    searchTextBox_KeyDown(sender, e);
                }
            } catch {
            }
        }
        private void lisBoxLocationSelection_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
            // Return confirms the highlighted location: SelectLocation selects it, scrolls to it
            // and loads its groups. Handled is set first so the key does not also reach the search
            // box. In both branches the popup closes and focus returns to the search box so typing
            // continues.
            case Key.Return: {

                    e.Handled = true;

                    ListBox item = sender as ListBox;
                    if (item == null) {
                        return;
                    }
                    if (item.SelectedItem != null) {
                        String l = item.SelectedItem.ToString();
                        int cIndex = searchTextBox.CaretIndex;

                        SelectLocation(item.SelectedItem as LocationEntry);
                    }

                    popupLocations.IsOpen = false;
                    searchTextBox.Focus();
                }
                break;
            case Key.Escape: {
                    e.Handled = true;
                    popupLocations.IsOpen = false;
                    searchTextBox.Focus();
                }

                break;
            }
        }
        /// <summary>
        /// Mouse counterpart of the Return path above: selects the clicked location, closes the
        /// popup and returns focus to the search box.
        /// </summary>
        private void lisBoxLocationSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;

            ListBox item = sender as ListBox;
            if (item == null) {
                return;
            }

            if (item.SelectedItem != null) {
                String l = item.SelectedItem.ToString();
                int cIndex = searchTextBox.CaretIndex;

                SelectLocation(item.SelectedItem as LocationEntry);
            }

            popupLocations.IsOpen = false;
            searchTextBox.Focus();
        }
        private void listBoxGroupSelection_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
            // Return picks the highlighted group; SelectGroupEntry stores it and at once browses
            // its members, replacing the current results.
            case Key.Return: {

                    e.Handled = true;
                    ListBox item = sender as ListBox;
                    if (item == null) {
                        return;
                    }

                    if (item.SelectedItem != null) {
                        SelectGroupEntry(item.SelectedItem as GroupEntry);
                    }
                    popupGroups.IsOpen = false;
                    searchTextBox.Focus();
                }
                break;
            case Key.Escape: {
                    e.Handled = true;
                    popupGroups.IsOpen = false;
                    searchTextBox.Focus();
                }
                break;
            }
        }
        /// <summary>
        /// Mouse counterpart of the group Return path: selects the clicked group, which browses it,
        /// then closes the popup and refocuses the search box.
        /// </summary>
        private void listBoxGroupSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;

            ListBox item = sender as ListBox;
            if (item == null) {
                return;
            }

            if (item.SelectedItem != null) {
                SelectGroupEntry(item.SelectedItem as GroupEntry);
            }
            popupGroups.IsOpen = false;
            searchTextBox.Focus();
        }
        /// <summary>
        /// Runs after the text box has applied the key, so tBox.Text already holds the typed
        /// character. Keys in the switch either open a popup, stop here, or fall through to
        /// SearchKeyInput, which navigates or searches.
        /// </summary>
        private void searchTextBox_KeyUp(object sender, KeyEventArgs e) {

            TextBox tBox = sender as TextBox;
            if (tBox == null) {
                return;
            }

            // Text length and caret position after the keystroke; the caret rectangle anchors the
            // popups below.
            int lastTextLen = tBox.Text != null ? tBox.Text.Length : 0;
            int caretIndex;
            int entriesCount = 0;

            caretIndex = tBox.CaretIndex;
            if (viewModel.SearchResults.Entries != null) {
                entriesCount = viewModel.SearchResults.Entries.Count;
            }

            switch (e.Key) {
            case Key.OemPeriod: {
                    // Typing "." alone opens the location list and ".." alone opens the group
                    // list, placed at the caret. Example: text "." with at least one known
                    // location opens popupLocations; text ".." opens popupGroups only when the
                    // current location has groups. Any other text containing a period falls
                    // through and is searched.
                    if ("..".Equals(tBox.Text)) {
                        if (viewModel.GroupList != null && viewModel.GroupList.Count > 0) {
                            e.Handled = true;
                            ShowGroupsPopup(tBox.GetRectFromCharacterIndex(caretIndex, true));
                            return;
                        }
                    } else if (@".".Equals(tBox.Text) && locations.Count > 0) {
                        e.Handled = true;
                        ShowLocationsPopup(tBox.GetRectFromCharacterIndex(caretIndex, true));
                        return;
                    }
                }
                break;
            // Escape is fully handled in searchTextBox_KeyDown, which clears selection, text or
            // results, so key-up stops here and starts no search.
            case Key.Escape: {
                }
                e.Handled = true;
                return;
            case Key.Back: {
                    e.Handled = true;
                }
                // Deleting the last character clears results and the location selection. Unless
                // the full-text index or exact search is active, Backspace starts no new search,
                // so shortening the text keeps the current results.
                if (0 == lastTextLen) {
                    SwSearchClearResults();
                }
                if (IPBXSearchIndex.FullText != viewModel.SelectedPBXSearchIndex &&
                    false == swApp.exactSearch) {
                    return;
                }
                break;
            case Key.Right: {
                    // Right arrow at the end of the text descends into a location when the
                    // selected (or first) result is a location entry. The key is marked handled
                    // only if that happened, and in either case no search is run.
                    if (tBox.Text != null && tBox.Text.Length == tBox.CaretIndex) {
                        if (RecurseIntoLocationWithSearch()) {
                            e.Handled = true;
                        }
                        return;
                    }
                }
                break;
            }

            SearchKeyInput(tBox.Text, e);
        }
        private void searchTextBox_KeyDown(object sender, KeyEventArgs e) {
            TextBox tBox = sender as TextBox;
            if (tBox == null) {
                return;
            }

            // The number of listed rows decides the third Escape stage below.
            int entriesCount = viewModel.SearchResults.Entries != null ? viewModel.SearchResults.Entries.Count : 0;

            switch (e.Key) {
            // Escape clears one layer per press: first the selection, then the text, then the
            // listed rows, finally everything including the selected location. Example: with text
            // "ab" and a selected result, three presses deselect, empty the box and remove the
            // rows; a fourth resets all.
            case Key.Escape: {
                    e.Handled = true;
                    if (viewModel.SearchResults.SelectedItem != null) {
                        viewModel.SearchResults.SelectedItem = null;
                    } else if (!string.IsNullOrEmpty(tBox.Text)) {
                        tBox.Text = null;
                    } else if (0 < entriesCount) {
                        viewModel.SearchResults.Entries.ClearEntries();
                    } else {
                        SwSearchClearResults();
                    }
                }
                break;
            // Page keys are marked handled on key-down so the text box does not act on them; the
            // paging itself happens in SearchKeyInput on key-up.
            case Key.Prior: {
                    e.Handled = true;
                }
                break;
            case Key.Next: {
                    e.Handled = true;
                }
                break;
            default:
                break;
            }
        }
        /// <summary>
        /// Opens the location popup at the caret rectangle and moves focus into its list with the
        /// first entry highlighted, so Return or Escape in lisBoxLocationSelection_KeyDown apply at
        /// once.
        /// </summary>
        private void ShowLocationsPopup(Rect placementRect) {

            popupLocations.PlacementTarget = searchTextBox;
            popupLocations.PlacementRectangle = placementRect;
            popupLocations.IsOpen = true;

            lisBoxLocationSelection.ItemsSource = viewModel.Locations.Entries;

            lisBoxLocationSelection.SelectedIndex = 0;

            lisBoxLocationSelection.Focus();
        }
        private void ShowGroupsPopup(Rect placementRect) {
            popupGroups.PlacementTarget = searchTextBox;

            popupGroups.PlacementRectangle = placementRect;
            popupGroups.IsOpen = true;

            listBoxGroupSelection.ItemsSource = viewModel.GroupList;

            // Highlights the current group: its index field gives the list position, falling back
            // to 0 when no group is selected. With no group, SelectedItem becomes null and index 0
            // then highlights the first group.
            int newSelectedIndex = 0;
            GroupEntry item = viewModel.GroupListSelectedItem as GroupEntry;
            if (item != null) {
                newSelectedIndex = item.index;
            }
            listBoxGroupSelection.SelectedItem = item;
            listBoxGroupSelection.SelectedIndex = newSelectedIndex;
            listBoxGroupSelection.Focus();
        }
        private void searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {

            // App-wide shortcuts are consumed in the tunneling preview phase, before the text box
            // or the search handlers see the key; a nonzero IsShortcut result marks a shortcut.
            if (0 != swApp.IsShortcut(Keyboard.Modifiers, e.Key, true)) {
                e.Handled = true;
                swApp.ProcessShortcut(sender, Keyboard.Modifiers, e.Key, true);
            }
        }
        private void searchTextBox_PreviewKeyUp(object sender, KeyEventArgs e) {
            // The key-up of a shortcut is also marked handled, so the bubbling key-up handlers
            // receive it as already handled.
            if (0 != swApp.IsShortcut(Keyboard.Modifiers, e.Key, false)) {
                e.Handled = true;
            }
        }
        private void messageSendGrid_KeyDown(object sender, KeyEventArgs e) {

            // Only an unmodified Return is acted on here; it sends and closes the panel when
            // sending succeeds, and is marked handled either way.
            if (ModifierKeys.None == Keyboard.Modifiers && Key.Return == e.Key) {
                switch (e.Key) {
                case Key.Return: {
                        if (SendMessageFromDialog()) {
                            CloseMessageDialog();
                        }
                        e.Handled = true;
                    }
                    break;
                case Key.Escape: {
                        CancelMessageDialog();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
                }
            }
        }
        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // An empty box resets lastSearch, so typing the same text again is not skipped by the
            // duplicate check in PbxSearch. Every text change also refreshes the dial preview and
            // the clear button.
            if (string.IsNullOrEmpty(searchTextBox.Text)) {
                lastSearch = null;
            }
            e.Handled = true;
            UpdateDialTargetPreview();
            ToggleClearButtonVisibility();
        }
        private void listBoxSearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            ListBox item = sender as ListBox;
            // The double click dials only when the ListBoxItem found by the helper carries the
            // selected result; otherwise nothing happens.
            ListBoxItem listBoxItem = DragDrop.HitTestHelper_FindAncestor(item, typeof(ListBoxItem), null) as ListBoxItem;
            if (listBoxItem != null) {
                if (listBoxItem.DataContext == viewModel.SearchResults.SelectedItem) {
                    DoubleClickAction_SearchResult();
                }
            }
        }
        private void listBoxSearchResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            SwSearchSetFocusOnSearchBox();
        }
        /// <summary>
        /// Raised by the editable text blocks; args.name identifies the block, and the handlers
        /// below dispatch on its prefix.
        /// </summary>
        private void MyEditableTextBlockModeChanged(object sender, RoutedEventArgs e) {
            e.Handled = true;

            MyEditableTextBlockModeChangedArgs args = e as MyEditableTextBlockModeChangedArgs;
            if (args != null) {

                switch (args.modeEvent) {
                case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.EnterPressed: {
                        // An edit takes effect only when Return is pressed with text different
                        // from the saved value; unchanged text sends nothing.
                        if (args.curText != args.savText) {
                            HandleTextBlockEdited(args.name, args.curText, args.savText);
                        }
                    }
                    break;
                case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.Editing: {
                        HandleTextBlockEditing(args.name);
                    }
                    break;
                case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.NonEditing: {
                        HandleTextBlockNonEditing(args.name);
                    }
                    break;
                default:
                    break;
                }
            }
        }
        #region DragDrop

        /// <summary>
        /// Drag events over the results grid go to the shared DragDrop helper; DragEnter and Drop
        /// pass this control, which implements IDropHelper through DragDrop_IsDroppable and
        /// DragDrop_PerformDrop.
        /// </summary>
        private void GridSearchRes_DragEnter(object sender, System.Windows.DragEventArgs e) {
            DragDrop.DragEnter(this, sender, e);
        }
        private void GridSearchRes_DragLeave(object sender, System.Windows.DragEventArgs e) {
            DragDrop.DragLeave(sender, e);
        }
        private void GridSearchRes_DragOver(object sender, System.Windows.DragEventArgs e) {

            // While dragging, the result entry found by the helper becomes the selection, because
            // the drop target is resolved from the selected entry in
            // SwSearchGetTargetForOutgoingCall. SelectedItem is assigned only when it differs,
            // avoiding redundant assignments during the frequent DragOver events.
            ListBoxItem listBoxItem = DragDrop.HitTestHelper_FindAncestor(listBoxSearchResult, typeof(ListBoxItem), null) as ListBoxItem;
            SearchResultPbxEntry entry = listBoxItem != null ? listBoxItem.DataContext as SearchResultPbxEntry : null;

            if (entry != null) {
                if (viewModel.SearchResults.SelectedItem != entry) {
                    viewModel.SearchResults.SelectedItem = entry;
                }
            }
            DragDrop.DragOver(sender, e);
        }
        private void GridSearchRes_Drop(object sender, System.Windows.DragEventArgs e) {
            DragDrop.Drop(this, e);
        }
        #endregion
        private void popupActivities_Loaded(object sender, RoutedEventArgs e) {
            activityPopup = sender as Popup;
            // a popup's child is loaded only when the popup opens: the list is taken from the popup
            listBoxActivitiesSelection_Loaded(activityPopup.Child, e);
        }
        private void listBoxActivitiesSelection_Loaded(object sender, RoutedEventArgs e) {
            // Each load gives the list a fresh ActivityEntries collection built for swApp.version.
            // ShowActivities and ProcessActivityEdit act only after both lbActivities and
            // activityPopup have been set.
            lbActivities = sender as ListBox;
            lbActivities.ItemsSource = new ActivityEntries(swApp.version);
        }
        private void popupActivities_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }
        private void listBoxActivitiesSelection_KeyDown(object sender, KeyEventArgs e) {
            bool focusLastGotFocus = false;
            switch (e.Key) {
            // Return applies the highlighted activity only when one is selected, and Escape just
            // closes. Any other key returns before CloseActivities, so arrow navigation keeps the
            // popup open. After Escape, focus goes back to the search box.
            case Key.Return: {
                    e.Handled = true;
                    ListBox item = sender as ListBox;
                    if (item == null) {
                        return;
                    }
                    ActivityEntry selectedEntry = item.SelectedItem != null ? item.SelectedItem as ActivityEntry : null;
                    if (selectedEntry != null) {
                        ProcessActivityEdit();
                    }
                }
                break;
            case Key.Escape: {
                    e.Handled = true;
                    focusLastGotFocus = true;
                }
                break;
            default:
                return;
            }
            CloseActivities();
            if (focusLastGotFocus) {
                searchTextBox.Focus();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            ShowActivities();
        }
        /// <summary>
        /// A click closes the popup and then applies the clicked activity through
        /// ProcessActivityEdit.
        /// </summary>
        private void listBoxActivitiesSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            CloseActivities();
            ProcessActivityEdit();
        }
        private void textActivity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ShowActivities();
        }
        private void textActivity_KeyDown(object sender, KeyEventArgs e) {

            // Return is handled on key-down so nothing else reacts to it; the popup opens on the
            // matching key-up below.
            if (ModifierKeys.None == Keyboard.Modifiers && Key.Return == e.Key) {
                e.Handled = true;
            }
        }
        private void textActivity_KeyUp(object sender, KeyEventArgs e) {
            if (ModifierKeys.None == Keyboard.Modifiers && Key.Return == e.Key) {
                e.Handled = true;
                ShowActivities();
            }
        }
        private void txtToSend_Loaded(object sender, RoutedEventArgs e) {

            // The message box can load after its panel became visible; focusing it here gives it
            // the keyboard in that case.
            textBoxMessageSend = sender as TextBox;
            if (textBoxMessageSend != null) {
                if (Visibility.Visible == borderDetailsSendMessage.Visibility) {
                    textBoxMessageSend.Focus();
                }
            }
        }

        /// <summary>
        /// locations maps a location name to its LocationEntry and mirrors
        /// viewModel.Locations.Entries. GuiUpdateLocationProxy adds to both, while the "." popup
        /// check and RecurseIntoLocationWithSearch read it.
        /// </summary>
        Hashtable locations = new Hashtable(100);
        /// <summary>
        /// NUM_REQUESTED is the page size for PBX searches; requests ask for one more user than
        /// this to learn whether a further page exists. SwNotify_NewConfig keeps it within 5 to 20.
        /// </summary>
        int NUM_REQUESTED = 5;
        /// <summary>
        /// Key of this control's guistate element in the persistence XML.
        /// </summary>
        string name = "SearchPBX";

        private void listBoxLocations_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Changing the location clears the rows and loads that location's groups into the
            // group list; with no location selected, SetGroupList receives null.
            if (swApp.pbx == null) {
                return;
            }
            ListBox item = sender as ListBox;
            if (item != null) {
                viewModel.SearchResults.Entries.ClearEntries();
                LocationEntry entry = item.SelectedItem as LocationEntry;
                pelvovo.pbx.IGroup[] groups = entry != null ? swApp.pbx.GetPbxGroups(entry.Location) : null;
                viewModel.SetGroupList(groups);
                SwSearchSetFocusOnSearchBox();
            }
            ToggleClearButtonVisibility();
        }
        /// <summary>
        /// The more and previous buttons page through results, first taking focus back to the
        /// search box so keys keep working.
        /// </summary>
        private void moreButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            SwSearchSetFocusOnSearchBox();
            HandleSearchPageDown();
        }
        private void prevButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            SwSearchSetFocusOnSearchBox();
            HandleSearchPageUp();
        }
        private void groupGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            SwSearchSetFocusOnSearchBox();
            NewGroupSelected();
        }
        /// <summary>
        /// The clear button wipes rows, input and location selection, then returns focus to the
        /// search input through the app.
        /// </summary>
        private void eraseButton_Click(object sender, RoutedEventArgs e) {
            SwSearchClearResults();
            swApp.TrySearchSetInputFocus();
        }
        private void noteBlock_Loaded(object sender, RoutedEventArgs e) {
            noteBlock = sender as MyEditableTextBlockControl;
        }
        /// <summary>
        /// Clicking the note area switches the editable note block into edit mode; noteBlock is set
        /// only once noteBlock_Loaded has run.
        /// </summary>
        private void noteBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            if (noteBlock != null) {
                noteBlock.Edit();
            }
        }
        /// <summary>
        /// The split button and view model can become available in either order; this runs when the
        /// button loads and returns while the button is still null.
        /// </summary>
        private void SetDropDownItems() {
            if (splitButton == null) {
                return;
            }
            if (viewModel != null) {
                splitButton.SetDropDownItems(viewModel.PBXSearchIndexes);
            }
        }
        private void SearchIndexSplitButton_Loaded(object sender, RoutedEventArgs e) {

            e.Handled = true;
            splitButton = sender as MySplitButton;
            SetDropDownItems();
        }
        /// <summary>
        /// The location button toggles: clicking the selected location deselects it, clicking
        /// another selects it. A location marked disconnected and not flagged SoapExclude is asked
        /// to reconnect at that point.
        /// </summary>
        private void locationButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            // The button sits inside a templated element whose DataContext is the LocationEntry,
            // so the entry is taken from the logical parent.
            DependencyObject parent = LogicalTreeHelper.GetParent(sender as DependencyObject);
            FrameworkElement h = parent != null ? parent as FrameworkElement : null;
            LocationEntry entry = h != null ? h.DataContext as LocationEntry : null;
            if (entry != null) {
                if (viewModel.Locations.SelectedItem != null && viewModel.Locations.SelectedItem.Equals(entry)) {
                    viewModel.Locations.SelectedItem = null;
                } else {
                    viewModel.Locations.SelectedItem = entry;
                    if (entry.IsDisconnected && !entry.SoapExclude) {
                        swApp.pbx.PbxTryReconnectLocation(entry.Location);
                    }
                }
            }
        }
        /// <summary>
        /// Same parent lookup as locationButton_Click; the entry fills the split button's drop-down
        /// items.
        /// </summary>
        private void locationButton_Loaded(object sender, RoutedEventArgs e) {
            MySplitButton b = sender as MySplitButton;
            DependencyObject parent = LogicalTreeHelper.GetParent(sender as DependencyObject);
            FrameworkElement h = parent != null ? parent as FrameworkElement : null;
            LocationEntry entry = h != null ? h.DataContext as LocationEntry : null;
            if (entry != null) {
                entry.SetDropDownItems(b);
            }
        }
        /// <summary>
        /// The tooltip is built when it opens, so it reflects the current selection: with an
        /// address it reads "&lt;resource text&gt;: &lt;address&gt;", otherwise only the resource
        /// text. The resource string is looked up once and cached in emailToolTip.
        /// </summary>
        private void txEmailButton_ToolTipOpening(object sender, ToolTipEventArgs e) {

            Button b = sender as Button;
            if (b != null) {
                if (emailToolTip == null) {
                    emailToolTip = ResMan.GetString(@"strTipSendMessageEmail");
                }
                string email = GetEmailOfSelected();
                if (!string.IsNullOrEmpty(email)) {
                    b.ToolTip = string.Format("{0}: {1}", emailToolTip, email);
                } else {
                    b.ToolTip = emailToolTip;
                }
            }
        }

        private string emailToolTip;

        #region ISwitchboardSearchHandler Members

        /// <summary>
        /// Counters tagging call-list and diversion requests. Each request stores its number on the
        /// entry, and an answer is applied only to an entry holding the same number, so a reply to
        /// an older request is ignored.
        /// </summary>
        ulong searchGetCallsContext;
        ulong searchGetDiversionsContext;
        /// <summary>
        /// Location plus text of the last search started by PbxSearch; for example, "loc1" and
        /// "abc" give "loc1abc". A repeat of the same key is skipped, and null lets the next search
        /// run.
        /// </summary>
        string lastSearch;
        /// <summary>
        /// Cursor of the full-text index query; a new full-text search replaces it and paging moves
        /// it.
        /// </summary>
        VlvCursor vlvCursor;
        /// <summary>
        /// Tag of the current asynchronous name or number search. 0 means no search is current;
        /// SwSearchClearResults resets it, so answers still in flight no longer match and are
        /// discarded.
        /// </summary>
        ulong searchContext;
        /// <summary>
        /// searchTimer refreshes every listed entry, with searchInterval derived from
        /// NUM_REQUESTED; callsTimer re-fetches calls of the selected entry every 2 s.
        /// </summary>
        DispatcherTimer searchTimer;
        TimeSpan searchInterval;
        DispatcherTimer callsTimer;
        /// <summary>
        /// Element references captured in Loaded or TextChanged handlers because these elements
        /// live in templates or popups; each stays null until its handler has run.
        /// </summary>
        private MySplitButton splitButton;
        private TextBox textBoxCallback;
        private Popup activityPopup;
        private ListBox lbActivities;
        private TextBox textBoxMessageSend;
        private MyEditableTextBlockControl noteBlock;

        /// <summary>
        /// Returns the next search tag, skipping 0 because 0 marks no current search. Example: at
        /// ulong.MaxValue the increment wraps to 0 in unchecked arithmetic, and the second
        /// increment yields 1.
        /// </summary>
        private ulong IncSearchContext() {
            if (0 == (searchContext = searchContext + 1)) {
                ++searchContext;
            }
            return searchContext;
        }

        /// <summary>
        /// True when the text is non-empty and every character is a digit, '*' or '#'. Examples:
        /// "0301234" and "*21#" are numbers; "12a", "+49" and "" are not. Such input is searched as
        /// E164 instead of by name.
        /// </summary>
        private bool search_is_number(string text) {
            if (text == null || 0 >= text.Length) return false;
            foreach (char ch in text) {
                if (ch < '0' || ch > '9')
                    if (ch != '*'
                        && ch != '#'
                        )
                        return false;
            }
            return true;
        }
        /// <summary>
        /// Moves the selection one step and turns stepping past either end into paging. Example
        /// with 5 rows: with nothing selected, Down selects index 0 and Up selects index 4; Down
        /// from index 4 gives 5, which equals the count and pages down; Up from index 0 gives -1
        /// and pages up.
        /// </summary>
        private void ProceedSelectedItem(bool up) {
            int index = -1;
            int entriesCount = viewModel.SearchResults.Entries.Count;
            SearchResultPbxEntry selectedItem;

            if (0 == entriesCount) {
                return;
            }
            selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selectedItem == null) {
                if (false == up) {
                    index = 0;
                } else {
                    index = entriesCount - 1;
                }
            } else {
                index = viewModel.SearchResults.Entries.IndexOf(selectedItem);
                index = up ? index - 1 : index + 1;
            }
            if (0 <= index) {
                if (index < entriesCount) {
                    viewModel.SearchResults.SelectedItem = viewModel.SearchResults.Entries[index];
                } else if (index == entriesCount) {
                    HandleSearchPageDown();
                }
            } else {
                HandleSearchPageUp();
            }
        }
        /// <summary>
        /// Starts the search for a page key. With no key, the last listed entry supplies one: its
        /// H323 under the Name index, otherwise its Name.
        /// </summary>
        private void ProceedSearch(string s) {
            if (String.IsNullOrEmpty(s)) {
                SearchResultPbxEntry lastEntry = viewModel.SearchResults.GetLastEntry();
                if (lastEntry != null) {
                    if (viewModel.SelectedPBXSearchIndex == IPBXSearchIndex.Name) {
                        s = lastEntry.H323;
                    } else {
                        s = lastEntry.Name;
                    }
                }
            }
            if (String.IsNullOrEmpty(s)) {
                return;
            }
            // exactSearch is turned off so the page's answers are not prefix-filtered against the
            // box text in GuiAsyncFindUserResult. The key is stored in SearchSoapCursor and the
            // caret moves to its end.
            swApp.exactSearch = false;
            viewModel.SearchSoapCursor = s;
            searchTextBox.CaretIndex = s.Length;
            PbxSearch(s);
        }
        /// <summary>
        /// Both helpers do nothing while swApp.pbx is null. The context object is what
        /// GuiAsyncGetCallsResult and GuiAsyncQueryDiversionResult later match against the entry.
        /// </summary>
        private void PbxGetCallsInfo(string cn, string loc, object context) {
            if (swApp.pbx != null) {
                swApp.pbx.PbxGetCallsAsync(context, cn, loc);
            }
        }
        private void PbxGetDiversionInfo(string cn, string loc, object context) {
            if (swApp.pbx != null) {
                swApp.pbx.PbxQueryDiversionAsync(context, cn, loc);
            }
        }
        /// <summary>
        /// Refreshes every listed entry with a size-1 lookup marked isUpdate, so the answer updates
        /// that row in place instead of adding one. Under the Name index the key is the H323 with
        /// the name left null; otherwise the key is the name.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs e) {

            if (swApp.pbx != null) {
                ulong count = 0;
                string name;
                string h323;
                string searchKey;

                foreach (SearchResultPbxEntry he in viewModel.SearchResults.Entries) {
                    // The per-entry tag is how the isUpdate branch of GuiAsyncFindUserResult finds
                    // the row an answer belongs to. Because IncSearchContext also advances
                    // searchContext, any non-update search still answering becomes stale after a
                    // tick.
                    he.searchContext = IncSearchContext();
                    name = he.Name;
                    h323 = null;
                    searchKey = name;
                    if (viewModel.SelectedPBXSearchIndex == IPBXSearchIndex.Name) {
                        h323 = he.H323;
                        name = null;
                        searchKey = h323;
                    }
                    swApp.pbx.PbxFindUserAsync(
                        new SearchContextUserInfo(he.searchContext,
                        /*	isUpdate*/		true,
                        /*	numReq*/		1,
                        searchKey, null),
                        he.Loc,
                        name,
                        h323,
                        null,
                        /*size*/			1,
                        false);

                    count++;

                    // updateDiversions is set by SetDiversion after a call-forward change. It is
                    // cleared before the query, so each change re-reads diversions once.
                    if (he.updateDiversions) {
                        he.updateDiversions = false;
                        he.contextGetDiversions = ++searchGetDiversionsContext;
                        PbxGetDiversionInfo(he.Name, he.Loc, new SearchPBXQueryDiversionContextInfo(he.contextGetDiversions));
                    }
                }
                // Start is called again only when at least one entry was queried.
                if (0 < count) {
                    searchTimer.Start();
                }
            }
        }
        /// <summary>
        /// The interval is 2 s plus 1000 ms for every full 5 of NUM_REQUESTED, using integer
        /// division. Examples: 5 gives 3 s, 12 gives 4 s, 20 gives 6 s. An existing timer takes the
        /// new interval at once.
        /// </summary>
        private void CalcSetSearchInterval() {
            searchInterval = new TimeSpan(0, 0, 0, 2 /*sec*/, 1000 /*millisec*/* (NUM_REQUESTED / 5));
            if (searchTimer != null) {
                searchTimer.Interval = searchInterval;
            }
            if (Tracer.traceToBuf) {
                Tracer.WriteLine("pbx search: search-sz={0} interval={1}",
                    NUM_REQUESTED,
                    searchInterval.ToString());
            }
        }
        /// <summary>
        /// Creates the timer on first use. Stopping before Start makes every call restart the full
        /// interval, so the refresh fires one interval after the last call, for instance after the
        /// last answer of a search.
        /// </summary>
        private void SearchTimerStart() {

            if (searchTimer == null) {
                searchTimer = new System.Windows.Threading.DispatcherTimer();
                searchTimer.Tick += new EventHandler(SearchTimer_Tick);
                CalcSetSearchInterval();
            }
            if (searchTimer.IsEnabled) {
                searchTimer.Stop();
            }
            searchTimer.Start();
        }
        private void SearchTimerStop() {

            if (searchTimer == null) {
                return;
            }
            searchTimer.Stop();
        }
        /// <summary>
        /// Same restart pattern with a fixed 2 s interval; each request for the selected entry's
        /// calls pushes the next refresh back by 2 s.
        /// </summary>
        private void CallsTimerStart() {

            if (callsTimer == null) {
                callsTimer = new System.Windows.Threading.DispatcherTimer();
                callsTimer.Tick += new EventHandler(CallsTimer_Tick);
                callsTimer.Interval = new TimeSpan(0, 0, 0, 2 /*sec*/, 0 /*millisec*/);
            }
            if (callsTimer.IsEnabled) {
                callsTimer.Stop();
            }
            callsTimer.Start();
        }
        private void CallsTimerStop() {

            if (callsTimer == null) {
                return;
            }
            callsTimer.Stop();
        }
        /// <summary>
        /// While something is selected, each tick asks for its calls again, which also restarts the
        /// timer; once nothing is selected the timer stops itself.
        /// </summary>
        private void CallsTimer_Tick(object sender, EventArgs e) {

            if (swApp.pbx != null) {
                if (viewModel.SearchResults.SelectedItem != null) {
                    GetCallsForSelected();
                } else {
                    CallsTimerStop();
                }
            }
        }
        /// <summary>
        /// Splits raw input. A leading ".." or "." (typed to open the popups) is removed, and
        /// location and group come from the current selections, not from the text. Example: "..
        /// mey" with location "loc1" and group "g1" selected gives l "loc1", g "g1", s "mey". Null
        /// input leaves all three null.
        /// </summary>
        private void GetLocationAndText(string input, out string l, out string g, out string s) {

            l = null;
            g = null;
            s = null;
            if (input == null) {
                return;
            }
            if (input.StartsWith(@"..")) {
                s = input.Remove(0, 2);
            } else if (input.StartsWith(".")) {
                s = input.Remove(0, 1);
            } else {
                s = input;
            }

            LocationEntry lEntry = viewModel.Locations.SelectedItem as LocationEntry;
            if (lEntry != null) {
                l = lEntry.Location;
            }
            GroupEntry groupEntry = viewModel.GroupListSelectedItem as GroupEntry;
            if (groupEntry != null) {
                g = groupEntry.Name;
            }

            if (Tracer.traceToBuf) {
                Tracer.WriteLine("loc='{0}' group='{1}' txt='{2}'", l, g, s != null ? s : "");
            }
            if (s != null) {
                s = s.Trim();
            }
        }
        /// <summary>
        /// Shows the target a call would use: "E164:H323" when both are known, one of them alone
        /// otherwise, and empty when neither is. Example: e164 "201" and h323 "abc" give "201:abc".
        /// </summary>
        private void UpdateDialTargetPreview() {
            string guid = null;
            string e164 = null;
            string h323 = null;
            string cn = null;
            SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref cn, ref h323);
            viewModel.DialTargetPreview = string.Format(@"{0}{1}{2}",
                e164 != null ? e164 : "",
                (e164 != null && h323 != null) ? @":" : "",
                h323 != null ? h323 : "");
        }
        /// <summary>
        /// Requests the selected entry's calls and restarts the calls timer; an entry whose H323 is
        /// privacy-filtered is not queried, and with no selection the timer stops. The fresh
        /// context number makes earlier answers outdated.
        /// </summary>
        private void GetCallsForSelected() {
            SearchResultPbxEntry entry = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (entry != null) {
                if (swApp.IsPrivacyCallFiltered(entry.H323)) {
                    return;
                }
                entry.contextGetCalls = ++searchGetCallsContext;
                PbxGetCallsInfo(entry.Name, entry.Loc, new SearchPbxGetCallsContextInfo(entry.Handle, entry.contextGetCalls));
                CallsTimerStart();
            } else {
                CallsTimerStop();
            }
        }
        /// <summary>
        /// Any modifier key aborts. Up and Down move the selection, and PageUp and PageDown page.
        /// Every other key clears the paging history, calls swApp.RestoreExactSearch and searches
        /// the current input.
        /// </summary>
        public void SearchKeyInput(string input, KeyEventArgs e) {

            ModifierKeys modKeys = Keyboard.Modifiers;
            if (modKeys != ModifierKeys.None) return;

            switch (e.Key) {
            case Key.Up: {
                    e.Handled = true;
                    ProceedSelectedItem(true);
                }
                return;
            case Key.Down: {
                    e.Handled = true;
                    ProceedSelectedItem(false);
                }
                return;
            case Key.Prior: {
                    e.Handled = true;
                    HandleSearchPageUp();
                }
                return;
            case Key.Next: {
                    e.Handled = true;
                    HandleSearchPageDown();
                }
                return;
            default: {
                    viewModel.SearchResults.Entries.ClearHistory();
                    swApp.RestoreExactSearch();
                    PbxSearch(input);
                }
                break;
            }
        }
        /// <summary>
        /// Sends the message text to the resolved target. This needs a selected entry, a message
        /// box with non-empty text, a pbx and at least an E164 or H323 target. The callback is the
        /// callback box text when it is non-empty, else null. Focus moves to the panel first.
        /// </summary>
        private bool SendMessageFromDialog() {

            SearchResultPbxEntry selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            borderDetailsSendMessage.Focus();
            if (textBoxMessageSend != null && selectedItem != null) {
                if (textBoxMessageSend.Text != null && 0 < textBoxMessageSend.Text.Length) {
                    if (swApp.pbx != null) {
                        string mGuid = null;
                        string mE164 = null;
                        string mCn = null;
                        string mH323 = null;
                        SwSearchGetTargetForOutgoingCall(ref mGuid, ref mE164, ref mCn, ref mH323);
                        if (mE164 != null || mH323 != null) {
                            string callback = ((textBoxCallback != null && 0 < textBoxCallback.Text.Length)) ? textBoxCallback.Text : null;
                            //send message
                            swApp.pbx.PbxUserMessageAsync(null, 0, mE164, mH323, textBoxMessageSend.Text, callback);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closing after a successful send also clears the search results, while cancelling keeps
        /// them; both empty the message box, collapse the panel and refocus the search box.
        /// </summary>
        private void CloseMessageDialog() {
            if (textBoxMessageSend != null) {
                textBoxMessageSend.Text = null;
            }
            borderDetailsSendMessage.Visibility = Visibility.Collapsed;
            SwSearchClearResults();
            FocusTextBox();
        }
        private void CancelMessageDialog() {
            if (textBoxMessageSend != null) {
                textBoxMessageSend.Text = null;
            }
            borderDetailsSendMessage.Visibility = Visibility.Collapsed;
            FocusTextBox();
        }
        /// <summary>
        /// swApp is set only when the main window is a Window1; otherwise it stays null and no
        /// config notification is registered. The details pane starts hidden, the view model
        /// becomes the DataContext, and results start cleared.
        /// </summary>
        private void Startup() {

            if (Application.Current.MainWindow != null) {
                if (Application.Current.MainWindow.GetType() == typeof(Window1)) {
                    swApp = Application.Current.MainWindow as ISwitchboardApp;
                }
            }
            borderDetails.Visibility = Visibility.Hidden;
            viewModel = new SearchPbxControlViewModel(this);

            DataContext = viewModel;
            if (swApp != null) {
                swApp.Add_SwNotify_NewConfig(new SwNotify_NewConfig(SwNotify_NewConfig));
            }
            SwSearchClearResults();
        }
        /// <summary>
        /// Descends into a location listed as a search result. The selected entry, or the first one
        /// when nothing is selected, must have UserType Loc; its location is looked up in locations
        /// by H323 first, then by Name. On a match the rows are cleared, the location is selected
        /// and its groups loaded, and true tells the caller the Right key was used.
        /// </summary>
        private bool RecurseIntoLocationWithSearch() {

            if (0 == viewModel.SearchResults.Entries.Count) {
                return false;
            }
            SearchResultPbxEntry entry = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (entry == null) {
                entry = viewModel.SearchResults.Entries[0];
            }
            if (entry != null && IUserType.Loc == entry.UserType) {
                LocationEntry lEntry = locations[entry.H323] as LocationEntry;
                if (lEntry == null) {
                    lEntry = locations[entry.Name] as LocationEntry;
                }
                if (lEntry != null) {
                    SwSearchClearResults();
                    SelectLocation(lEntry);
                    viewModel.Locations.SelectedItem = lEntry;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Selecting also scrolls the location list and replaces the group list with the location's
        /// groups from the PBX.
        /// </summary>
        private void SelectLocation(LocationEntry entry) {
            if (entry != null) {
                //just select and scroll 
                viewModel.Locations.SelectedItem = entry;
                listBoxLocations.ScrollIntoView(viewModel.Locations.SelectedItem);
                pelvovo.pbx.IGroup[] groups = swApp.pbx.GetPbxGroups(entry.Location);
                viewModel.SetGroupList(groups);
            }
        }
        /// <summary>
        /// Dials the selected entry for the main user. DigestSeachEntryForOutgoingCall may rewrite
        /// or drop the number, and the call is placed only if a number, H323 or name remains;
        /// afterwards the results clear and focus returns to the search box.
        /// </summary>
        private void DoubleClickAction_SearchResult() {

            string mGuid = null;
            string mE164 = null;
            string mCn = null;
            string mH323 = null;
            string nodenum = null;
            SearchResultPbxEntry selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selectedItem != null) {
                mCn = selectedItem.Name;
                mH323 = selectedItem.H323;
                mE164 = selectedItem.E164;
                nodenum = selectedItem.Nodenum;
            } else {
                return;
            }
            DigestSeachEntryForOutgoingCall(selectedItem, null, null, ref mGuid, ref mE164, ref mCn, ref mH323);
            if (mE164 != null || mH323 != null || mCn != null) {
                bool perm = false;
                swApp.pbx.PbxCallAsync(swApp.mainUser.handle, mCn, mE164, mH323, perm);
                SwSearchClearResults();
                SwSearchSetFocusOnSearchBox();
            }
        }
        /// <summary>
        /// Dispatches on the block name prefix: "cfu" or "cfnr" change a diversion, "note" sends
        /// presence, and "DialTextBlock" runs the Connect command. Null names and other prefixes
        /// are ignored.
        /// </summary>
        private void HandleTextBlockEdited(string what, string cur, string old) {
            if (what == null) {
                return;
            }
            if (what.StartsWith("cfu") || what.StartsWith("cfnr")) {
                SetDiversion(what, cur, old);
                return;
            }
            if (what.StartsWith("note")) {
                SetPresenceNote(cur, old);
                return;
            }
            if (what.StartsWith("DialTextBlock")) {
                SwitchboardCommands.Connect.Execute(null, DialTextBlock);
                return;
            }
        }
        /// <summary>
        /// Entering edit mode on the note sets IsNoteInEdit on the selected entry; TryHideNote
        /// clears it again.
        /// </summary>
        private void HandleTextBlockEditing(string what) {
            SearchResultPbxEntry selSearchResult = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (what == null || selSearchResult == null) {
                return;
            }
            if (what.StartsWith("note")) {
                selSearchResult.IsNoteInEdit = true;
                return;
            }
        }
        /// <summary>
        /// Leaving edit mode clears the note flag, or for the dial block returns focus to the
        /// search input.
        /// </summary>
        private void HandleTextBlockNonEditing(string what) {
            if (what == null) {
                return;
            }
            if (what.StartsWith("note")) {
                TryHideNote();
                return;
            }
            if (what.StartsWith("DialTextBlock")) {
                swApp.TrySearchSetInputFocus();
                return;
            }
        }
        /// <summary>
        /// Updates one call-forward type of the selected entry. The entry shows the typed text at
        /// once, while the PBX gets only the digits, '*' and '#' from it. The old diversion is
        /// deleted before the new one is added, and an empty new value only deletes. Example: old
        /// "200" and typed "0 30-123" delete "200" and add "030123".
        /// </summary>
        private void SetDiversion(string what, string cur, string old) {
            SearchResultPbxEntry selSearchResult = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (what == null || selSearchResult == null) {
                return;
            }


            string cfx = null;

            if (what.StartsWith("cfu")) {
                cfx = @"cfu";
                selSearchResult.CFU = cur;

            } else if (what.StartsWith("cfnr")) {
                cfx = @"cfnr";
                selSearchResult.CFNR = cur;
            } else {
                return;
            }

            // filteredOut stays null when no character qualifies, so typed "abc" deletes the old
            // diversion and adds none.
            string filteredOut = null;
            foreach (char ch in cur) {
                if ((ch >= '0' && ch <= '9') || ch == '*' || ch == '#') {
                    filteredOut += ch;
                }
            }
            cur = filteredOut;

            if (old != null && 0 < old.Length) {
                pelvovo.pbx.IDiversion d = swApp.pbx.diversion_make(cfx, old);
                swApp.pbx.UserDiversionDelete(d, selSearchResult.Name, selSearchResult.Loc);
            }

            if (cur != null && 0 < cur.Length) {
                pelvovo.pbx.IDiversion d = swApp.pbx.diversion_make(cfx, cur);
                swApp.pbx.UserDiversionAdd(d, selSearchResult.Name, selSearchResult.Loc);
            }
            // Flags the entry and restarts the refresh timer, so the next tick re-reads the
            // diversions from the PBX.
            selSearchResult.updateDiversions = true;
            SearchTimerStart();
            swApp.TrySearchSetInputFocus();
        }
        private void TryHideNote() {
            SearchResultPbxEntry item = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (item == null) {
                return;
            }
            item.IsNoteInEdit = false;
        }
        /// <summary>
        /// Sends the activity and the note held by the selected entry, then ends note editing and
        /// returns focus to the search input. Nothing is sent while swApp or its pbx is missing.
        /// </summary>
        private void SetPresenceNote(string cur, string old) {

            SearchResultPbxEntry item = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (item == null) {
                return;
            }
            if (swApp != null && swApp.pbx != null) {
                swApp.pbx.PbxSetPresenceAsync(item.Loc, item.Guid, item.PresenceActivity, item.PresenceNote);
                TryHideNote();
                swApp.TrySearchSetInputFocus();
            }
        }
        /// <summary>
        /// Opens the activity list only with the write-presence right, after the popup and list
        /// have loaded, and when the selected entry allows presence edits. The entry's current
        /// activity is preselected through ActivityEntries.SelectActivity and scrolled into view.
        /// </summary>
        private void ShowActivities() {
            if (swApp.rightWritePresence
                && lbActivities != null
                && activityPopup != null) {

                SearchResultPbxEntry item = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
                if (item == null || !item.AllowEditPresence) {
                    return;
                }
                lbActivities.Focusable = true;
                activityPopup.Focusable = true;
                activityPopup.IsOpen = true;
                activityPopup.Visibility = Visibility.Visible;
                activityPopup.Focus();
                lbActivities.Focus();
                ActivityEntries entries = lbActivities.ItemsSource as ActivityEntries;
                if (item != null && entries != null) {
                    ActivityEntry selEntry = entries.SelectActivity(item.PresenceActivity);
                    lbActivities.SelectedItem = selEntry;
                    if (selEntry != null) {
                        lbActivities.SelectedIndex = selEntry.index;
                    }
                    if (lbActivities.SelectedItem != null) {
                        lbActivities.ScrollIntoView(lbActivities.SelectedItem);
                    }
                }
            }
        }
        /// <summary>
        /// Closing sets both IsOpen and Visibility; ShowActivities sets both back.
        /// </summary>
        private void CloseActivities() {
            if (activityPopup != null && activityPopup.IsOpen) {
                activityPopup.IsOpen = false;
                activityPopup.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Applies the activity chosen in the list. Presence is sent only if the activity differs
        /// from the entry's current one, keeping the entry's note. Choosing unknown ends note
        /// editing; any other activity opens the note for editing when the entry has no note yet.
        /// The popup closes and focus returns even when rights or selection are missing.
        /// </summary>
        private void ProcessActivityEdit() {
            if (swApp.rightWritePresence
                && lbActivities != null && swApp.pbx != null) {

                ActivityEntry lbitem = lbActivities.SelectedItem as ActivityEntry;
                SearchResultPbxEntry srchitem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
                if (srchitem != null && !srchitem.AllowEditPresence) {
                    return;
                }

                if (lbitem != null && srchitem != null) {
                    if (lbitem.activity != srchitem.PresenceActivity) {
                        swApp.pbx.PbxSetPresenceAsync(srchitem.Loc, srchitem.Guid, lbitem.activity, srchitem.PresenceNote);
                    }
                    if (IPresenceActivity.unknown == lbitem.activity) {
                        TryHideNote();
                    } else if (false == srchitem.HasNote) {
                        srchitem.IsNoteInEdit = true;
                    }
                }
            }
            CloseActivities();
            swApp.TrySearchSetInputFocus();
        }
        /// <summary>
        /// Browses the chosen group in the selected location. With the full-text index active, the
        /// location and group become the only query terms; otherwise the PBX is asked for the
        /// group's members.
        /// </summary>
        private void BrowseGroupList(GroupEntry groupEntry) {
            LocationEntry lEntry = viewModel.Locations.SelectedItem as LocationEntry;
            if (groupEntry != null && lEntry != null) {
                if (IPBXSearchIndex.FullText == viewModel.SelectedPBXSearchIndex) {
                    PbxSearchFullText(lEntry.Location, groupEntry.Name, null);
                    return;
                }
                BrowseGroupList(lEntry.Location, groupEntry.Name, null);
            }
        }
        /// <summary>
        /// Filters the group's members by s: number text goes to E164, and other text goes to H323
        /// under the Name index or to the name under any other index. An empty s asks for all
        /// members. Results are not returned but fed one by one into GuiAsyncFindUserResult.
        /// </summary>
        private void BrowseGroupList(string loc, string group, string s) {
            string name = null;
            string h323 = null;
            string e164 = null;
            if (s == null) {
                s = "";
            }
            if (search_is_number(s)) {
                e164 = s;
            } else {
                switch (viewModel.SelectedPBXSearchIndex) {
                case IPBXSearchIndex.Name:
                    h323 = s;
                    break;
                case IPBXSearchIndex.LongName:
                default:
                    name = s;
                    break;
                }
            }
            if (group != null && loc != null) {
                // Members are fetched synchronously, one more than the page size, so an extra
                // member triggers the More button.
                pelvovo.pbx.IUser[] users = swApp.pbx.PbxFindPbxGroupMembers(loc, group, name, h323, e164, NUM_REQUESTED + 1);

                if (users != null) {
                    // A fresh tag via ++searchContext makes these results current. With curZIndex
                    // counting 0, 1, 2 and so on, each member passes the same paging logic as
                    // asynchronous answers. Example with NUM_REQUESTED 5 and 6 users: five rows
                    // are added, and the sixth only sets HasMoreButton on the fifth.
                    SearchContextUserInfo context = new SearchContextUserInfo(++searchContext, false, NUM_REQUESTED, name, null);
                    int curZIndex = 0;
                    foreach (pelvovo.pbx.IUser u in users) {
                        GuiAsyncFindUserResult(context, u, null, users.Length, curZIndex++);
                    }
                }
            }
        }
        /// <summary>
        /// Paging history is cleared on any group change. The rows are cleared but a leading "." or
        /// ".." stays in the box, and with no group selected nothing is browsed.
        /// </summary>
        private void NewGroupSelected() {
            viewModel.SearchResults.Entries.ClearHistory();
            if (viewModel.GroupListSelectedItem != null) {
                SearchClearForGroupBrowsing();
                BrowseGroupList(viewModel.GroupListSelectedItem as GroupEntry);
            } else {
                SearchClearForGroupBrowsing();
            }
        }
        private void SelectGroupEntry(GroupEntry entry) {
            if (entry == null) {
                return;
            }
            viewModel.GroupListSelectedItem = entry;
            NewGroupSelected();
        }
        /// <summary>
        /// The full-text index pages with its cursor. Other indexes ask the result list for the key
        /// of the previous page and search again from it; nothing happens when no key is available.
        /// </summary>
        private void HandleSearchPageUp() {
            if (IPBXSearchIndex.FullText == viewModel.SelectedPBXSearchIndex) {
                PbxSearchFullTextUp();
                return;
            }
            string s = null;
            if (viewModel.SearchResults.Entries.CanPageUp(ref s)) {
                if (s != null) {
                    ProceedSearch(s);
                }
            }
        }
        /// <summary>
        /// Same as paging up, except that CanPageDown also receives the selected search index.
        /// </summary>
        private void HandleSearchPageDown() {
            if (IPBXSearchIndex.FullText == viewModel.SelectedPBXSearchIndex) {
                PbxSearchFullTextDown();
                return;
            }
            string s = null;
            if (viewModel.SearchResults.Entries.CanPageDown(ref s, viewModel.SelectedPBXSearchIndex)) {
                if (s != null) {
                    ProceedSearch(s);
                }
            }
        }
        /// <summary>
        /// The clear button is visible whenever there is text, a selected location or a selected
        /// group.
        /// </summary>
        private void ToggleClearButtonVisibility() {
            if (string.IsNullOrEmpty(searchTextBox.Text) &&
                viewModel.Locations.SelectedItem == null &&
                viewModel.GroupListSelectedItem == null) {
                eraseButton.Visibility = Visibility.Hidden;
            } else {
                eraseButton.Visibility = Visibility.Visible;
            }
        }

        private SearchPbxControlViewModel viewModel;
        /// <summary>
        /// Stays null when the main window was not a Window1 at startup.
        /// </summary>
        internal ISwitchboardApp swApp;

        /// <summary>
        /// Opaque value stored for the drag-and-drop helper; this control only holds it.
        /// </summary>
        public object dropContext { get { return _dropContext; } set { _dropContext = value; } }
        private object _dropContext;

        /// <summary>
        /// Decides whether a search answer is dropped. It is kept when its tag is current and not
        /// discarded, and either rows already exist, the search had no name pattern, or this first
        /// answer starts with the pattern ignoring case (its H323 under the Name index, its name
        /// otherwise). A current first answer that does not match shows the zero-entries text.
        /// Dropped contexts are marked discarded and their tag zeroed, so later answers of the same
        /// request are dropped too. Example: pattern "mey" keeps "Meyer" and drops "Braun".
        /// </summary>
        private bool DiscardSearchResponse(SearchContextUserInfo sctx, pelvovo.pbx.IUser user) {
            if (sctx.searchContext == searchContext && !sctx.discard) {
                IPBXSearchIndex index =
                    sctx.IsSearchIndexOverridden
                        ?
                    sctx.overriddenSearchIndex
                        :
                    viewModel.SelectedPBXSearchIndex;
                if (0 == viewModel.SearchResults.Entries.Count &&
                    !string.IsNullOrEmpty(sctx.namePattern)) {

                    string name = user.name;
                    if (IPBXSearchIndex.Name == index) {
                        name = user.h323;
                    }
                    if (!string.IsNullOrEmpty(name) &&
                        name.StartsWith(sctx.namePattern, true, null)
                        ) {
                        return false;
                    }
                } else {
                    return false;
                }
                viewModel.SearchInfo = ResMan.GetString(@"strLdapZeroEntries");
            }
            if (!sctx.discard) {
                sctx.discard = true;
                sctx.searchContext = 0;
            }
            return true;
        }

        /// <summary>
        /// Handles every user answer of an asynchronous or group search. isUpdate answers come from
        /// the refresh timer and update the row carrying the same tag. Other answers pass
        /// DiscardSearchResponse, then update a row with the same Guid or add a new row, honouring
        /// the page size.
        /// </summary>
        public void GuiAsyncFindUserResult(object context, pelvovo.pbx.IUser user, pelvovo.pbx.IDiversion[] divs, int total, int curZIndex) {

            SearchContextUserInfo sctx = (SearchContextUserInfo)context;
            if (sctx == null) {
                return;
            }
            // With exact search on, answers whose H323 (Name index) or name (LongName index) does
            // not start with the typed text are skipped; number text and other indexes are not
            // filtered. If the last answer (curZIndex >= total - 1) is skipped and no rows exist,
            // the zero-entries text is shown.
            if (swApp.exactSearch) {
                string l;
                string g;
                string s;
                GetLocationAndText(searchTextBox.Text, out l, out g, out s);

                bool isnr = search_is_number(s);
                bool filtered = false;
                if (!string.IsNullOrEmpty(s) && false == isnr) {
                    switch (viewModel.SelectedPBXSearchIndex) {
                    case IPBXSearchIndex.Name:
                        filtered = false == user.h323.StartsWith(s, StringComparison.InvariantCultureIgnoreCase);
                        break;
                    case IPBXSearchIndex.LongName:
                        filtered = false == user.name.StartsWith(s, StringComparison.InvariantCultureIgnoreCase);
                        break;
                    default:
                        break;
                    }
                }
                if (filtered) {
                    if (0 < total && curZIndex >= total - 1 && 0 == viewModel.SearchResults.Entries.Count) {
                        viewModel.SearchInfo = ResMan.GetString(@"strLdapZeroEntries");
                    }
                    return;
                }
            }
            // Caps total at the page size; for example, numRequested 5 and total 6 give 5.
            int total_visible = total <= sctx.numRequested ? total : sctx.numRequested;
            if (false == sctx.isUpdate) {
                SearchResultPbxEntry entry = null;
                {
                    if (DiscardSearchResponse(sctx, user)) {
                        return;
                    }
                    foreach (SearchResultPbxEntry e in viewModel.SearchResults.Entries) {
                        if (e.Guid.Equals(user.guid)) {
                            entry = e;
                            break;
                        }
                    }
                    // A row with the same Guid is updated in place, so a user reported twice
                    // yields one row.
                    if (entry != null) {
                        string email = swApp.FetchEmailAddress(user.GetV10EmailAddress(), user.h323, user.loc);
                        entry.Update(swApp, user.guid, user.handle,
                            email,
                            user.name, user.disp, user.state, user.alert, user.channel, user.e164,
                            user.h323, user.loc, user.node, user.nodenum, user.presence != null ? user.presence.hasPresenceActivity : false,
                            user.presence != null && user.presence.hasPresenceActivity ? user.presence.presenceActivity : IPresenceActivity.unknown,
                            user.presence != null ? user.presence.status : null,
                            user.presence != null ? user.presence.note : null);
                    } else {
                        SearchResultPbxEntry last = viewModel.SearchResults.GetLastEntry();
                        // The answer beyond the page size (curZIndex + 1 > numRequested) adds no
                        // row but gives the last row a More button, and once that is set later
                        // answers are not added either. Single-result requests (numRequested 1)
                        // never page. Example with 5: curZIndex 0 to 4 add rows, and curZIndex 5
                        // sets HasMoreButton.
                        if (1 < sctx.numRequested && curZIndex + 1 > sctx.numRequested) {
                            if (0 < viewModel.SearchResults.Entries.Count && last != null) {
                                last.HasMoreButton = true;
                            }
                        } else if (!((last != null) && last.HasMoreButton)) {

                            string email = swApp.FetchEmailAddress(user.GetV10EmailAddress(), user.h323, user.loc);
                            entry =
                                new SearchResultPbxEntry(
                                    swApp,
                                    email,
                                    user.guid,
                                    user.handle,
                                    user.name, user.disp, user.state, user.alert, user.channel, user.e164,
                                    user.h323, user.loc, user.node, user.nodenum, user.presence != null ? user.presence.hasPresenceActivity : false,
                                    user.presence != null ? user.presence.presenceActivity : IPresenceActivity.unknown,
                                    user.presence != null ? user.presence.status : null,
                                    user.presence != null ? user.presence.note : null,
                                    user.usertype, user.groups);

                            // The last visible row gets a Previous button when the result list
                            // holds an earlier page; for example, with total 6 and numRequested 5
                            // this is the row at curZIndex 4.
                            if (total_visible == curZIndex + 1) {
                                entry.HasPrevButton = viewModel.SearchResults.Entries.HasPage();
                            }
                            entry.AllowEditCF = swApp.rightWriteCF;
                            SetEntryAllowEditPresence(entry, user);
                            // add to search result
                            viewModel.SearchResults.Entries.AddEntry(entry);
                            if (Tracer.traceToBuf) {
                                Tracer.WriteLine("SearchPbx-SearchResult[cnt={0}]: name='{1}' guid='{2}'",
                                    viewModel.SearchResults.Entries.Count,
                                    entry.Name,
                                    entry.Guid
                                    );
                            }
                            // Set for single lookups from SwSearchSingleObjectDetails, so the
                            // found user is selected at once.
                            if (sctx.autoSelectResult) {
                                viewModel.SearchResults.SelectedItem = entry;
                                eraseButton.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    // contextGetDiversions 0 means the entry has never asked for its diversions;
                    // the first accepted answer triggers that query once.
                    if (entry != null && 0 == entry.contextGetDiversions) { // not registered yet
                        entry.contextGetDiversions = ++searchGetDiversionsContext;
                        // get CF, DND, DNR
                        PbxGetDiversionInfo(user.name, user.loc, new SearchPBXQueryDiversionContextInfo(entry.contextGetDiversions));
                    }
                    // Every accepted answer restarts the refresh timer, so refreshing begins one
                    // interval after the last answer.
                    SearchTimerStart();
                }
            } else {
                // Refresh answers update the row whose tag matches. If that row is selected and
                // not privacy-filtered, its calls are requested again with a new call context.
                foreach (SearchResultPbxEntry se in viewModel.SearchResults.Entries) {
                    if (se.searchContext == sctx.searchContext) {
                        string email = swApp.FetchEmailAddress(user.GetV10EmailAddress(), user.h323, user.loc);
                        se.Update(swApp, user.guid, user.handle,
                            email,
                            user.name, user.disp, user.state, user.alert, user.channel, user.e164,
                            user.h323, user.loc, user.node, user.nodenum, user.presence != null ? user.presence.hasPresenceActivity : false,
                            user.presence != null ? user.presence.presenceActivity : IPresenceActivity.unknown,
                            user.presence != null ? user.presence.status : null,
                            user.presence != null ? user.presence.note : null);

                        SearchResultPbxEntry selected = (SearchResultPbxEntry)viewModel.SearchResults.SelectedItem;
                        if (se != selected ||
                            swApp.IsPrivacyCallFiltered(se.H323)) {
                            break;
                        }
                        se.contextGetCalls = ++searchGetCallsContext;
                        PbxGetCallsInfo(user.name, user.loc, new SearchPbxGetCallsContextInfo(user.handle, se.contextGetCalls));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Applies a call list only when at least one row exists and the answer's context equals
        /// the entry's latest contextGetCalls, so older answers are dropped. The selected entry is
        /// checked first; without a selection the entry is found by context.
        /// </summary>
        public void GuiAsyncGetCallsResult(object context, pelvovo.pbx.ICall[] calls) {

            SearchPbxGetCallsContextInfo sctx = context as SearchPbxGetCallsContextInfo;

            if (sctx == null || 0 >= viewModel.SearchResults.Entries.Count) {
                return;
            }
            SearchResultPbxEntry entry = (SearchResultPbxEntry)viewModel.SearchResults.SelectedItem;
            if (entry == null) {
                foreach (SearchResultPbxEntry e in viewModel.SearchResults.Entries) {
                    if (e.contextGetCalls == sctx.context) {
                        entry = e;
                        break;
                    }
                }
            }
            if (entry != null) {
                if (entry.contextGetCalls == sctx.context) {
                    entry.UpdateCalls(calls);
                    if (entry.Calls != null) {
                        // Starts a directory reverse lookup once per call, trying the call's E164
                        // first and then this_e164, provided the directory accepts the number.
                        // IsReversLookupTriggered prevents repeats on later refreshes. The loop
                        // stops at the first call without a ConfId, since the ConfId is passed as
                        // the lookup's context.
                        foreach (CallsResultEntry ce in entry.Calls) {
                            if (ce.ConfId == null) {
                                break;
                            }
                            if (false == ce.IsReversLookupTriggered) {
                                if (ce.e164 != null && swApp.pbx.DirectoryIsNumberEligiblibleForLookup(ce.e164)) {
                                    swApp.pbx.DirectoryReverseLookupForNumber(ce.ConfId, ce.e164);
                                    ce.IsReversLookupTriggered = true;
                                } else if (ce.this_e164 != null && swApp.pbx.DirectoryIsNumberEligiblibleForLookup(ce.this_e164)) {
                                    swApp.pbx.DirectoryReverseLookupForNumber(ce.ConfId, ce.this_e164);
                                    ce.IsReversLookupTriggered = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The lookup context is the call's ConfId string, and any other context type is ignored.
        /// The result goes to the selected entry together with that ConfId.
        /// </summary>
        public void GuiDirectoryReverseLookupForNumberResult(object context, string display) {
            if (typeof(string) != context.GetType()) {
                return;
            }
            SearchResultPbxEntry selSearchResult = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selSearchResult != null) {
                String confId = context as String;
                selSearchResult.DirectoryReverseLookupForNumberResult(confId, display);
            }
        }
        /// <summary>
        /// Directory variant: the same ConfId check, passing the directory objects on to the
        /// selected entry.
        /// </summary>
        public void GuiDirectoryReverseLookupForNumberResult(object context, object ldap, object ldapContext, object ldapConfig) {
            if (typeof(string) != context.GetType()) {
                return;
            }
            SearchResultPbxEntry selSearchResult = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selSearchResult != null) {
                String confId = context as String;
                selSearchResult.DirectoryReverseLookupForNumberResult(confId, ldap, ldapContext, ldapConfig);
            }
        }

        /// <summary>
        /// Every row whose diversion context equals the answer's tag receives the diversions, group
        /// info and description.
        /// </summary>
        public void GuiAsyncQueryDiversionResult(object context, pelvovo.pbx.IDiversion[] diversions, string gi, string description) {

            SearchPBXQueryDiversionContextInfo qCtx = context as SearchPBXQueryDiversionContextInfo;

            foreach (SearchResultPbxEntry entry in viewModel.SearchResults.Entries) {
                if (entry.contextGetDiversions == qCtx.searchContext) {
                    entry.GuiAsyncQueryDiversionResult(diversions, gi, description);
                }
            }
        }

        public void GuiAsyncUpdateInfoResult(string type, object val) {
        }

        /// <summary>
        /// Keeps locations and viewModel.Locations.Entries in step: an unknown name adds an entry
        /// to both, a known one is updated, and a removed location stays listed but marked
        /// disconnected. Names that are null, empty or start with '\0' are ignored.
        /// </summary>
        public void GuiUpdateLocationProxy(string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot) {

            if (locations != null && location != null && location.Length > 0 && location[0] != '\0') {
                LocationEntry item = (LocationEntry)locations[location];
                if (!removed) {
                    if (item != null) {
                        item.Update(url, location, error, soapExclude);
                    } else {
                        item = new LocationEntry(location, url, error, soapExclude, isRoot);
                        locations.Add(location, item);
                        viewModel.Locations.Entries.Add(item);
                    }
                } else if (item != null) {
                    item.IsDisconnected = true;
                }
            }
        }

        /// <summary>
        /// Clears the results and both location collections.
        /// </summary>
        public void SwSearchClear() {
            SwSearchClearResults();
            if (locations != null) {
                locations.Clear();
            }
            viewModel.Locations.Clear();
        }

        public bool isSearchBoxFocused() {
            return searchTextBox.IsFocused;
        }

        public void SwSearchSetFocusOnSearchBox() {
            searchTextBox.Focus();
        }

        /// <summary>
        /// Looks up one user by number and name. The results are cleared, and the request uses a
        /// new tag, a page size of 1, auto-selection and the LongName index whatever index is
        /// chosen. The name is then put into the search box.
        /// </summary>
        public void SwSearchSingleObjectDetails(string location, string e164, string cn, string h323) {
            if (Tracer.traceToBuf) {
                Tracer.WriteLine("SearchPbx-Single:loc='{0}' e164='{1}' cn='{2}' h323='{3}'", location, e164, cn, h323);
            }
            SwSearchClearResults();
            SearchContextUserInfo single_sctx =
                new SearchContextUserInfo(IncSearchContext(), false, 1, cn, e164);
            single_sctx.autoSelectResult = true;
            single_sctx.overriddenSearchIndex = IPBXSearchIndex.LongName;
            single_sctx.IsSearchIndexOverridden = true;
            swApp.pbx.PbxFindUserAsync(
                single_sctx,
                location,
                cn, null, e164, 1, false
            );
            searchTextBox.Text = cn;
        }

        public void SwVisibilityChanged() {
        }

        /// <summary>
        /// Pushes a PBX user-database change into the listed row with the same Guid, including
        /// diversions when the user configuration is present; users not listed are ignored.
        /// </summary>
        public void GuiUserDBUpdate(string ip /*whom*/, string location, pelvovo.pbx.IUser user, pelvovo.pbx.IUserDBUpdateAction action, pelvovo.pbx.IGroup[] oldGroups) {
            if (0 >= viewModel.SearchResults.Entries.Count) {
                return;
            }
            SearchResultPbxEntry theEntry = null;
            foreach (SearchResultPbxEntry s in viewModel.SearchResults.Entries) {
                if (s.Guid.Equals(user.guid)) {
                    theEntry = s;
                    break;
                }
            }
            if (theEntry != null) {
                string email = swApp.FetchEmailAddress(user.GetV10EmailAddress(), user.h323, user.loc);
                theEntry.Update(swApp, user.guid, user.handle,
                    email,
                    user.name, user.disp, user.state, user.alert, user.channel, user.e164,
                    user.h323, user.loc, user.node, user.nodenum, user.presence != null ? user.presence.hasPresenceActivity : false,
                    user.presence != null && user.presence.hasPresenceActivity ? user.presence.presenceActivity : IPresenceActivity.unknown,
                    user.presence != null ? user.presence.status : null,
                    user.presence != null ? user.presence.note : null);

                if (user.userCfg != null) {
                    theEntry.GuiAsyncQueryDiversionResult(user.userCfg.diversions, user.userCfg.gi, user.userCfg.description);
                }
            }
        }
        /// <summary>
        /// Resolves what to dial for an entry or for raw text. With an entry, its Guid, Name, H323
        /// and E164 are the start. Without one, empty text resolves nothing, and text the directory
        /// can turn into a dialable number becomes e164 alone.
        /// </summary>
        public void DigestSeachEntryForOutgoingCall(SearchResultPbxEntry entry, string searchInput, string location, ref string guid, ref string e164, ref string cn, ref string h323) {

            string nodenum = null;
            string input = searchInput;
            string loc = location;
            bool masq = false;
            bool isnr = false;

            if (entry != null) {
                guid = entry.Guid;
                cn = entry.Name;
                h323 = entry.H323;
                e164 = entry.E164;
                nodenum = entry.Nodenum;
            } else {
                if (string.IsNullOrEmpty(input)) {
                    return;
                }
                string s;
                s = swApp != null ? swApp.DirectoryTryDialableNumberFromInternationalNumber(input) : null;
                if (s != null) {
                    e164 = s;
                    return;
                }
            }
            // Number text without an entry is dialed as typed, and a listed row with the same E164
            // supplies its Guid. With an entry, text that extends the entry's E164 is dialed
            // instead. Example: entry E164 "20" and input "2015" dial "2015"; input "2" keeps
            // "20".
            isnr = search_is_number(input);
            if (isnr) {
                if (entry == null) {
                    e164 = input;
                    if (guid == null) {
                        foreach (SearchResultPbxEntry se in viewModel.SearchResults.Entries) {
                            if (!string.IsNullOrEmpty(se.E164) &&
                                (0 == String.Compare(se.E164, e164))) {
                                guid = se.Guid;
                                break;
                            }
                        }
                    }
                } else {
                    if (entry.E164 != null) {
                        if (input.Length > entry.E164.Length) {
                            masq = input.StartsWith(entry.E164);
                        } else if (entry.E164.Length > input.Length) {
                            e164 = entry.E164;
                        }
                    }
                }
            }
            if (masq) {
                e164 = input;
            }

            // When a number exists and the entry's node differs from the main user's, the number
            // is rewritten by DestNumberToMainUserLocation with the entry's node and nodenum;
            // nodenum is set only from an entry, so entry is non-null here. For non-number input
            // on another node with no location, the number is rewritten only when nrOnlyDial is
            // set and dropped otherwise. Else a known number wins: name and H323 are cleared so
            // only the number is dialed.
            if (false == string.IsNullOrEmpty(e164) && false == string.IsNullOrEmpty(nodenum) && false == swApp.MainUserNodeEquals(entry.Node)) {
                e164 = swApp.DestNumberToMainUserLocation(entry.Node, nodenum, e164);
            } else if (entry != null && false == isnr && false == swApp.MainUserNodeEquals(entry.Node)) {
                if (string.IsNullOrEmpty(loc)) {
                    if (swApp.nrOnlyDial) {
                        e164 = swApp.DestNumberToMainUserLocation(entry.Node, entry.Nodenum, entry.E164);
                    } else {
                        e164 = null;
                    }
                }
            } else if (!string.IsNullOrEmpty(e164)) {
                cn = null;
                h323 = null;
            }
        }
        /// <summary>
        /// Resolves the outgoing target from the search text and the selection; under the full-text
        /// index the text first loses its equality terminator. While the dial text block is being
        /// edited, its preview text replaces the number.
        /// </summary>
        public void SwSearchGetTargetForOutgoingCall(ref string guid, ref string e164, ref string cn, ref string h323) {

            string l = null;
            string g = null;
            string s;

            string input = searchTextBox.Text;
            if (IPBXSearchIndex.FullText == viewModel.SelectedPBXSearchIndex) {
                input = swApp.index.TrimEqualityTerminator(searchTextBox.Text);
            }
            GetLocationAndText(input, out l, out g, out s);
            SearchResultPbxEntry entry = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;

            DigestSeachEntryForOutgoingCall(entry, s, l, ref guid, ref e164, ref cn, ref h323);

            if (DialTextBlock.IsInEditMode) {
                e164 = viewModel.DialTargetPreview;
            }
        }

        /// <summary>
        /// Full reset of rows, location selection, input, preview and info text; searchContext 0
        /// makes answers still in flight stale.
        /// </summary>
        public void SwSearchClearResults() {
            viewModel.SearchResults.Entries.ClearEntries();
            searchContext = 0;
            viewModel.Locations.SelectedItem = null;
            lastSearch = null;
            viewModel.SearchInput = null;
            viewModel.DialTargetPreview = null;
            viewModel.SearchInfo = null;
        }

        /// <summary>
        /// Like SwSearchClearResults, but keeps the location selection and reduces the input to its
        /// "." or ".." prefix with the caret at its end.
        /// </summary>
        public void SearchClearForGroupBrowsing() {
            viewModel.SearchResults.Entries.ClearEntries();
            searchContext = 0;
            lastSearch = null;
            if (viewModel.SearchInput != null) {
                if (viewModel.SearchInput.StartsWith("..")) {
                    viewModel.SearchInput = "..";
                } else if (viewModel.SearchInput.StartsWith(".")) {
                    viewModel.SearchInput = ".";
                } else {
                    viewModel.SearchInput = null;
                }
                if (viewModel.SearchInput != null) {
                    searchTextBox.CaretIndex = viewModel.SearchInput.Length;
                }
            }
            viewModel.DialTargetPreview = null;
            viewModel.SearchInfo = null;
        }

        public void FocusTextBox() {
            searchTextBox.Focus();
        }

        /// <summary>
        /// Reads pbx-search-size: values below 5 or above 20 fall back to 5, so "12" gives 12 and
        /// "30" gives 5. A missing value keeps the current size, and unparseable text or any other
        /// error resets it to 5. The refresh interval is recomputed in every case.
        /// </summary>
        public void SwNotify_NewConfig() {
            try {
                string s = (string)swApp.pbx.ConfigGetValue(@"pbx-search-size");
                if (!String.IsNullOrEmpty(s)) {
                    NUM_REQUESTED = int.Parse(s);
                }
                if (NUM_REQUESTED < 5) {
                    NUM_REQUESTED = 5;
                } else if (NUM_REQUESTED > 20) {
                    NUM_REQUESTED = 5;
                }
                CalcSetSearchInterval();
            } catch {
                NUM_REQUESTED = 5;
                CalcSetSearchInterval();
            }
        }

        /// <summary>
        /// Transfers or parks a dragged call to the resolved target. The types accepted by
        /// DragDrop_IsDroppable qualify, compared by exact type, and an outgoing call only while
        /// connected. The results are cleared after the hand-off; with no resolvable target nothing
        /// happens.
        /// </summary>
        public void DragDrop_PerformDrop(object data) {
            DragDropData dragDropData = data as DragDropData;
            CallEntry entry = dragDropData != null ? dragDropData.data as CallEntry : null;
            if (entry != null) {
                if (swApp != null && swApp.pbx != null) {
                    bool dropAllowed = false;

                    if (typeof(ActiveCallInEntry) == dragDropData.data.GetType()) {
                        dropAllowed = true;
                    } else if (typeof(ParkedCallEntry) == dragDropData.data.GetType()) {
                        dropAllowed = true;
                    } else if (typeof(WQCallEntry) == dragDropData.data.GetType()) {
                        dropAllowed = true;
                    } else if (typeof(ActiveCallOutEntry) == dragDropData.data.GetType()) {
                        if (entry != null && entry.CallState == (int)ICallState.CONNECT) {
                            dropAllowed = true;
                        }
                    }
                    if (dropAllowed) {
                        string mGuid = null;
                        string mE164 = null;
                        string mCn = null;
                        string mH323 = null;

                        SwSearchGetTargetForOutgoingCall(ref mGuid, ref mE164, ref mCn, ref mH323);
                        if (mE164 != null || mH323 != null || mCn != null) {
                            swApp.CallRedirectOrPark(entry, mGuid, mCn, mE164, mH323);
                            SwSearchClearResults();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts ActiveCallInEntry, WQCallEntry and ParkedCallEntry data, and ActiveCallOutEntry
        /// only in CONNECT state. Types are compared exactly, so subclasses do not match. The tip
        /// names the blind transfer and adds the dial preview as destination when one exists.
        /// </summary>
        public bool DragDrop_IsDroppable(object data, ref string dragTip) {

            DragDropData dragDropData = data as DragDropData;
            if (dragDropData != null && dragDropData.data != null) {
                bool dropDisallowed = true;
                if (typeof(ActiveCallInEntry) == dragDropData.data.GetType()) {
                    dropDisallowed = false;
                } else if (typeof(WQCallEntry) == dragDropData.data.GetType()) {
                    dropDisallowed = false;
                } else if (typeof(ParkedCallEntry) == dragDropData.data.GetType()) {
                    dropDisallowed = false;
                } else if (typeof(ActiveCallOutEntry) == dragDropData.data.GetType()) {
                    CallEntry entry = dragDropData.data as CallEntry;
                    if (entry != null && entry.CallState == (int)ICallState.CONNECT) {
                        dropDisallowed = false;
                    }
                }
                if (false == dropDisallowed) {
                    dragTip = ResMan.GetString("strTipDragBlindTransfer");
                    if (viewModel.DialTargetPreview != null) {
                        dragTip += string.Format(". {0}: {1}",
                            ResMan.GetString("strDestination"),
                            viewModel.DialTargetPreview);
                    }
                    return true;
                }
            }
            return false;
        }

        public void SetDefaultPersistenceInfo() {
            viewModel.SetDefaultPersistenceInfo();
        }

        /// <summary>
        /// Writes one guistate element keyed by name, holding widthCol1 and the search index as
        /// enum text, under parent; ReadPersistenceInfo reads the same attribute names.
        /// </summary>
        public void WritePersistenceInfo(XmlDocument doc, XmlNode parent) {
            XmlNode node = doc.CreateNode(System.Xml.XmlNodeType.Element, "guistate", null);

            XmlAttribute at = doc.CreateAttribute("name");
            at.Value = name;
            node.Attributes.Append(at);

            pelvovo.util.Util.WriteAttribute_Double(doc, node, "widthCol1", viewModel.WidthCol1);

            at = doc.CreateAttribute("selectedSearchIndex");
            at.Value = viewModel.SelectedPBXSearchIndex.ToString();
            node.Attributes.Append(at);

            parent.AppendChild(node);
        }

        /// <summary>
        /// Reads the first matching guistate. Each attribute is parsed on its own, so a bad value
        /// is logged and skipped without losing the others, and the index name is parsed ignoring
        /// case.
        /// </summary>
        public void ReadPersistenceInfo(XmlDocument doc) {
            XmlNodeList list = doc.SelectNodes("//switchboard/guistates/guistate[@name='" + name + "']");
            if (list != null && 1 <= list.Count) {
                foreach (XmlAttribute at in list[0].Attributes) {
                    try {
                        if ("widthCol1".Equals(at.Name)) {
                            viewModel.WidthCol1 = pelvovo.util.Util.ReadAttribute_Double(at.Value);
                        } else if ("selectedSearchIndex".Equals(at.Name)) {
                            viewModel.SelectedPBXSearchIndex = (IPBXSearchIndex)Enum.Parse(typeof(IPBXSearchIndex), at.Value, true);
                        }
                    } catch (Exception ex) {
                        if (swApp != null) {
                            swApp.GuiLogException(@"Reading Persistence Info(" + name + ")", ex);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts a search for input. A key equal to lastSearch is skipped; otherwise the rows are
        /// cleared and the refresh timer stopped before the request. Text the directory can turn
        /// into a dialable number is not searched. Otherwise the full-text index, group browsing
        /// (when a group is selected) or an asynchronous PBX lookup is used.
        /// </summary>
        public void PbxSearch(string input) {
            bool wasSearch = false;
            if (swApp.pbx != null) {
                string l;
                string g;
                string s;
                viewModel.SearchInfo = null;
                GetLocationAndText(input, out l, out g, out s);
                if (s != null && s.Length > 0) {
                    if ((l + s).Equals(lastSearch)) {
                        return;
                    }
                    lastSearch = l + s;

                    wasSearch = true;
                    if (viewModel.SearchResults.Entries != null) {
                        viewModel.SearchResults.Entries.ClearEntries();
                        SearchTimerStop();
                    }
                    if (swApp == null ||
                        null == swApp.DirectoryTryDialableNumberFromInternationalNumber(s)
                        ) {
                        if (IPBXSearchIndex.FullText == viewModel.SelectedPBXSearchIndex) {
                            PbxSearchFullText(l, g, s);
                        } else if (g != null) { //group browsing
                            if (s != null && s.Length <= 0) {
                                s = null;
                            }
                            BrowseGroupList(l, g, s);
                        } else {
                            // Number text is looked up by E164, asking for one user more than the
                            // page size so GuiAsyncFindUserResult can show a More button.
                            if (search_is_number(s)) { //number
                                swApp.pbx.PbxFindUserAsync(
                                    new SearchContextUserInfo(IncSearchContext(),
                                    /*	isUpdate*/		false,
                                    /*	numReq*/		NUM_REQUESTED,
                                    null,
                                    s),
                                    l,
                                    null, /*cn*/
                                    null, /*h323*/
                                    s, /*e164*/
                                    NUM_REQUESTED + 1, /*size*/
                                    false);
                            } else {
                                // Name text is sent with s as namePattern, which
                                // DiscardSearchResponse checks against the first answer; the
                                // selected index decides which lookup field carries s.
                                string h323 = s;
                                string cn = null;
                                if (IPBXSearchIndex.Name == viewModel.SelectedPBXSearchIndex) {
                                    cn = s;
                                    h323 = null;
                                }
                                swApp.pbx.PbxFindUserAsync(
                                    new SearchContextUserInfo(IncSearchContext(),
                                    /*	isUpdate*/		false,
                                    /*	numReq*/		NUM_REQUESTED,
                                    s /*cn*/,
                                    null /*e164*/),
                                    l,
                                    /*cn*/	h323,
                                    /*h323*/cn,
                                    /*e164*/null,
                                    NUM_REQUESTED + 1, /*size*/
                                    false);
                            }
                        }
                    }
                }
            }
            // Marks the PBX search as the last active search screen whenever a new non-empty key
            // was accepted, including the dialable-number case.
            if (wasSearch) {
                swApp.lastActiveSearchScreen = ISearchScreen.PbxSearch;
            }
        }
        /// <summary>
        /// Builds full-text terms in the order location, group, then the space-separated words of
        /// the text. Example: l "loc1", no group and s "anna berg" give {"loc1", "anna", "berg"}.
        /// Nothing is queried when all three are empty.
        /// </summary>
        private void PbxSearchFullText(string l, string g, string s) {

            bool hl = (false == string.IsNullOrEmpty(l));
            bool hg = (false == string.IsNullOrEmpty(g));
            bool hs = (false == string.IsNullOrEmpty(s));
            string[] terms = hs ? s.Split(' ') : null;

            int cnt = terms != null ? terms.Length : 0;
            cnt += hl ? 1 : 0;
            cnt += hg ? 1 : 0;
            if (0 >= cnt) {
                return;
            }
            string[] terms2 = new string[cnt];
            int idx = 0;
            if (hl) {
                terms2[idx++] = l;
            }
            if (hg) {
                terms2[idx++] = g;
            }
            int idx2 = 0;
            // cnt minus the location and group slots is the number of text words.
            for (cnt -= idx; 0 < cnt; cnt--) {
                terms2[idx++] = terms[idx2++];
            }
            PbxSearchFullTextExecute(terms2);
        }
        /// <summary>
        /// Runs a synchronous index query for one page. Non-null terms start a new query by
        /// dropping the cursor, while null terms re-run the query with the cursor already moved by
        /// paging. The info line shows the cursor range 1-based: head 0, last 4 and total 37
        /// display as 1, 5 and 37.
        /// </summary>
        private void PbxSearchFullTextExecute(string[] terms) {
            if (null != terms) {
                vlvCursor = null;
            }
            viewModel.SearchResults.Entries.ClearHistory();
            viewModel.SearchResults.Entries.ClearEntries();
            DateTime dtbefrore = DateTime.Now;
            char equality_terminator = swApp.index.configuredEqualityTerminator;
            object[] res = swApp.index.FtIndexQueryVlv(equality_terminator, terms, NUM_REQUESTED, ref vlvCursor);
            TimeSpan ts = DateTime.Now - dtbefrore;

            if (res != null) {
                swApp.index.GetStats();
                viewModel.SearchInfo = string.Format(ResMan.GetString(@"formatStrEntriesFromTo"),
                    vlvCursor.cursorHead + 1,
                    vlvCursor.cursorLast + 1,
                    vlvCursor.entriesTotal);

                int i = res.Length;
                foreach (object o in res) {
                    IUser u = o as IUser;
                    string email = swApp.FetchEmailAddress(u.GetV10EmailAddress(), u.h323, u.loc);
                    SearchResultPbxEntry entry =
                        new SearchResultPbxEntry(
                            swApp,
                            email,
                            u.guid,
                            u.handle,
                            u.name, u.disp, u.state, u.alert, u.channel, u.e164,
                            u.h323, u.loc, u.node, u.nodenum, u.presence != null ? u.presence.hasPresenceActivity : false,
                            u.presence != null ? u.presence.presenceActivity : IPresenceActivity.unknown,
                            u.presence != null ? u.presence.status : null,
                            u.presence != null ? u.presence.note : null,
                            u.usertype, u.groups);
                    if (u.userCfg != null) {
                        entry.GuiAsyncQueryDiversionResult(u.userCfg.diversions, u.userCfg.gi, u.userCfg.description);
                    }
                    // i counts down from the result count, so only the last row gets More and
                    // Previous buttons, taken from the cursor's state.
                    if (0 == --i) {
                        entry.HasMoreButton = vlvCursor.HasMore();
                        entry.HasPrevButton = vlvCursor.HasPrevious();
                    }
                    entry.AllowEditCF = swApp.rightWriteCF;
                    SetEntryAllowEditPresence(entry, u);
                    viewModel.SearchResults.Entries.AddEntry(entry);
                }
                PbxSearchBringIntoView(0);
            } else {
                viewModel.SearchInfo = ResMan.GetString(@"strLdapZeroEntries");
            }
        }
        /// <summary>
        /// Presence is editable only with the write right, and not when the user's presence is
        /// hidden locally.
        /// </summary>
        private void SetEntryAllowEditPresence(SearchResultPbxEntry entry, IUser user) {
            entry.AllowEditPresence = swApp.rightWritePresence;
            if (user != null && user.presence != null) {
                if (user.presence.isLocallyHidden) {
                    entry.AllowEditPresence = false;
                }
            }
        }
        /// <summary>
        /// Scrolls to a row only when that index exists.
        /// </summary>
        private void PbxSearchBringIntoView(int index) {
            if (viewModel.SearchResults.Entries != null && viewModel.SearchResults.Entries.Count > index) {
                listBoxSearchResult.ScrollIntoView(viewModel.SearchResults.Entries[index]);
            }
        }
        /// <summary>
        /// Paging without an earlier full-text query does nothing; otherwise the cursor moves and
        /// the same query runs again.
        /// </summary>
        private void PbxSearchFullTextDown() {

            if (null == vlvCursor) {
                return;
            }
            vlvCursor.PageDown();
            PbxSearchFullTextExecute(null);
        }
        private void PbxSearchFullTextUp() {
            if (null == vlvCursor) {
                return;
            }
            vlvCursor.PageUp();
            PbxSearchFullTextExecute(null);
        }

        /// <summary>
        /// Toggles the message panel for the selected entry, and closing it refocuses the search
        /// box. On opening, a number and/or info prefill the message as template body, a space,
        /// then number and info joined by a space; body "Please call" with "201" and "urgent" gives
        /// "Please call 201 urgent". The number also becomes the callback.
        /// </summary>
        public void ShowSendMessageDialog(string curE164, string curInfo) {

            SearchResultPbxEntry selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selectedItem != null) {
                selectedItem.Message = null;
                selectedItem.MessageCallback = null;
                borderDetailsSendMessage.Visibility = (Visibility.Collapsed == borderDetailsSendMessage.Visibility) ? Visibility.Visible : Visibility.Collapsed;
                if (Visibility.Visible != borderDetailsSendMessage.Visibility) {
                    FocusTextBox();
                }
                if (Visibility.Visible == borderDetailsSendMessage.Visibility) {
                    if (curE164 != null || curInfo != null) {
                        string info = curE164;
                        if (info != null && curInfo != null) {
                            info += " ";
                        }
                        info += curInfo;
                        pelvovo.pbx.MessageTemplateConfig template = swApp.ConfigSelectMessageTemplate();
                        string strBody = template.body;
                        selectedItem.Message = strBody + " " + info;
                        selectedItem.MessageCallback = curE164;
                    }
                    if (textBoxMessageSend != null) {
                        textBoxMessageSend.Focus();
                    }
                }
            }
        }
        public void HideSendMessageDialog() {
            borderDetailsSendMessage.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Fills message, callback and email for a caller without showing the panel. Unlike
        /// ShowSendMessageDialog, the template body is looked up as a resource key. Email is set
        /// only when the entry has one, and message and callback become null when neither number
        /// nor info is given.
        /// </summary>
        public void PrepareSendMessageDialog(string curE164, string curInfo, ref string email, ref string message, ref string messageCallback) {
            SearchResultPbxEntry selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selectedItem != null) {
                message = null;
                messageCallback = null;
                if (curE164 != null || curInfo != null) {
                    message = curE164;
                    if (message != null && curInfo != null) {
                        message += " ";
                    }
                    message += curInfo;
                    pelvovo.pbx.MessageTemplateConfig template = swApp.ConfigSelectMessageTemplate();
                    string strBody = ResMan.GetString(template.body);
                    message = strBody + " " + message;
                    messageCallback = curE164;
                }
                if (selectedItem.HasEmail) {
                    email = selectedItem.Email;
                }
            }
        }
        #region SearchPBX Command

        /// <summary>
        /// Re-runs the last search with the newly chosen index; lastSearch is cleared first because
        /// PbxSearch skips a key equal to it.
        /// </summary>
        internal void SearchPBXIndexChanged() {
            if (!string.IsNullOrEmpty(lastSearch)) {
                string s = lastSearch;
                lastSearch = null;
                PbxSearch(s);
            }
            FocusTextBox();
        }

        /// <summary>
        /// Jumps to the group named by the command parameter, in the selected entry's location or
        /// in swApp.location when it has none. The results are cleared and the location selected;
        /// if the group list holds that name, selecting it browses its members. Exceptions are
        /// swallowed.
        /// </summary>
        internal void SearchPBXGroup_Command_Executed(Object sender, ExecutedRoutedEventArgs e) {
            try {
                string key = e.Parameter as string;
                e.Handled = true;
                if (key != null) {
                    SearchResultPbxEntry entry = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
                    if (entry != null) {
                        string location = !string.IsNullOrEmpty(entry.Loc) ? entry.Loc : swApp.location;
                        LocationEntry lEntry = locations[location] as LocationEntry;
                        if (lEntry != null) {
                            SwSearchClearResults();
                            viewModel.Locations.SelectedItem = lEntry;
                            GroupEntry groupEntry = viewModel.GroupList.SearchByName(key);
                            if (groupEntry != null) {
                                SelectGroupEntry(groupEntry);
                            }
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the entry has no email.
        /// </summary>
        public String GetEmailOfSelected() {
            SearchResultPbxEntry selectedItem = viewModel.SearchResults.SelectedItem as SearchResultPbxEntry;
            if (selectedItem != null && selectedItem.HasEmail) {
                return selectedItem.Email;
            }
            return null;
        }
        #endregion

    }
}
