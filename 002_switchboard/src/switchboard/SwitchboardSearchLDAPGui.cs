/*
 * A WPF user control for the switchboard that takes typed input, runs a debounced LDAP directory
 * search, lists the results and turns the selected entry's number (or typed digits) into the dial
 * target for calls and drag-and-drop redirects. Key-up events go through SearchKeyInput and
 * DelaySearchFromInput, which restart a dispatcher timer; its tick calls LdapSearch, TxQuery sends
 * an asynchronous query, and the LDAP object calls back LdapGuiOnSearchResponse, which fills the
 * view model's Entries. The field lastSearch holds the last sent filter so repeats are skipped,
 * and searchContext tags each query so late responses can be dropped. One timer serves two modes,
 * chosen by resetFocus: restoring focus quickly or starting the delayed search. LDAP settings only
 * arrive through SwNotify_NewConfig; until then every search reports that the configuration is not
 * usable.
 */
namespace switchboard {
   using System;
   using System.Text;
   using System.Diagnostics;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Media.Animation;
   using System.Xml;


   public partial class SearchLdapControl : UserControl, pelvovo.ldap.ILdapGui, ISwitchboardSearchHandler, IDropHelper, ISwitchBoardUserInfoHandler{

      /// <summary>
      /// Set only when the split button's Loaded event fires; SetDropDownItems does nothing until
      /// then.
      /// </summary>
      private MySplitButton splitButton;
      /// <summary>
      /// Built on the first tooltip opening and reused after that.
      /// </summary>
      private string ttSearchByDepartment;

      /// <summary>
      /// Set in Startup only when the main window is a Window1; otherwise stays null.
      /// </summary>
      internal ISwitchboardApp swApp;
      private SearchLdapControlViewModel viewModel;

      /// <summary>
      /// Parsed from the PBX "query" configuration value in SwNotify_NewConfig; null until then or
      /// when that value is missing, which makes isLdapOk return false.
      /// </summary>
      private pelvovo.ldap.ILdapConfig ldapConfig;
      private pelvovo.ldap.ILdap ldap;
      /// <summary>
      /// Passed as the size limit of every query and quoted in the message shown when the server
      /// reports the limit was exceeded.
      /// </summary>
      private ulong querySizeLimit = 50;
      /// <summary>
      /// Created lazily in DelayTimerStart and shared by the debounced search and the focus
      /// restore.
      /// </summary>
      private System.Windows.Threading.DispatcherTimer delayTimer;
      /// <summary>
      /// When true, the next timer tick restores focus to the search box instead of searching.
      /// </summary>
      private bool resetFocus = false;
      private object _dropContext;

      /// <summary>
      /// Merged filter of the last query sent by TxQuery; a new filter equal to it is not sent
      /// again. Cleared when the text empties or the search index changes, so the same text can be
      /// searched again.
      /// </summary>
      private string lastSearch;
      /// <summary>
      /// Incremented before each query and passed as its user state, so LdapGuiOnSearchResponse can
      /// drop responses that belong to an older query.
      /// </summary>
      private int searchContext = 0;

      /// <summary>
      /// Keys this control's guistate element in the persisted settings, for both writing and
      /// reading.
      /// </summary>
      private string name = "SearchLdap";

      private pelvovo.util.EnumToLocalizedStringConverter conv = new pelvovo.util.EnumToLocalizedStringConverter();
      /// <summary>
      /// Debounce interval for searches: 500 ms after the last keystroke.
      /// </summary>
      private System.TimeSpan normalTick = new System.TimeSpan(0, 0, 0, 0, 500);
      /// <summary>
      /// Short interval used only to restore focus after clicks.
      /// </summary>
      private System.TimeSpan quickTick = new System.TimeSpan(0, 0, 0, 0, 50);
      /// <summary>
      /// Holds the tooltip text set in XAML, captured on first opening, so appending search info
      /// never builds on an already extended tooltip.
      /// </summary>
      private string stringSearchInfoToolTip;

      #region Gui Input/_event handling

      /// <summary>
      /// InitializeComponent has to run first because Startup uses named elements such as
      /// borderDetails and searchTextBox.
      /// </summary>
      public SearchLdapControl() {
         InitializeComponent();
         Startup();
      }

      /// <summary>
      /// Only key-ups from the search text box are forwarded; any exception from the handler is
      /// swallowed.
      /// </summary>
      private void OnKeyUp(Object sender, KeyEventArgs e) {
         try {
            if (sender.Equals(searchTextBox)) {
               searchTextBox_KeyUp(sender, e);
            }
         }
         catch { }
      }

      private void OnKeyDown(Object sender, KeyEventArgs e) {
         // to prevent env. window from stealing focus and key-input from us.
      }

      private void searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
         // check for shortcuts on down - some need to BubbleUP to be handled and not PreviewUP,
         // for example Pick-Up-Shortcuts need to go where KFF_5 is in ActiveCallControl
         if (swApp.IsShortcut(Keyboard.Modifiers, e.Key,true) != Shortcuts.ActionType.Unknown) {
            // Marking the event handled stops the shortcut key from reaching the text box as typed
            // input.
            e.Handled = true;
            swApp.ProcessShortcut(sender,Keyboard.Modifiers, e.Key, true);
         }
      }

      private void searchTextBox_PreviewKeyUp(object sender, KeyEventArgs e) {
         // check for shortcuts on up - some need to BubbleUP to be handled and not PreviewDOWN,
         // for example Redirectmenu-Shortcut has to be handled by SearchLDAPControl directly
         if (swApp.IsShortcut(Keyboard.Modifiers, e.Key,false) != Shortcuts.ActionType.Unknown) {
            // On key-up a shortcut is only marked handled, so the KeyUp handler does not treat it
            // as search input; no action is run here.
            e.Handled = true;
         }
      }

      /// <summary>
      /// Escape works in two stages: with an entry selected it drops the selection, a second Escape
      /// clears the text and previews. Any other key starts search handling when there is text, or
      /// empties the result list otherwise.
      /// </summary>
      private void searchTextBox_KeyUp(object sender, KeyEventArgs e) {
         TextBox txtBox = sender as TextBox;
         if (txtBox == null) {
            return;
         }
         switch (e.Key) {
            case Key.Escape:
               if (viewModel.SelectedItem != null) {
                  // reset to search-bar
                  viewModel.SelectedItem = null;
               }
               else {
                  // Clearing the text raises TextChanged, which also empties Entries and resets
                  // lastSearch.
                  txtBox.Text = null;
                  ClearSearchByInfos();
               }
               break;
            default:
               if (txtBox.Text != null && txtBox.Text.Length > 0) {
                  SearchKeyInput(txtBox, txtBox.Text, e);
               }
               else {
                  // Empties only the result list; previews and search info are left as they are.
                  ClearResults();
               }
               break;
         }
         e.Handled = true;
      }

      /// <summary>
      /// Runs on every text change, including programmatic ones, so typed digits show as dial
      /// target at once, before any debounced search.
      /// </summary>
      private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e) {
         TextBox txtBox = sender as TextBox;
         if (txtBox == null) {
            return;
         }
         if (txtBox.Text == null || txtBox.Text.Length <= 0) {
            // clear if text is empty
            viewModel.Entries.Clear();
            ClearSearchByInfos();
            // Resetting lastSearch lets retyping the same text send the query again.
            lastSearch = null;
         }
         else {
            UpdateDialTargetPreview();
         }
         e.Handled = true;
         ToggleClearButtonVisibility();
      }

      /// <summary>
      /// The details panel is visible only while an entry is selected; the dial target is
      /// recomputed because it depends on the selection.
      /// </summary>
      private void listBoxSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         if (viewModel.SelectedItem != null) {
            borderDetails.Visibility = Visibility.Visible;
         }
         else {
            borderDetails.Visibility = Visibility.Collapsed;
         }
         UpdateDialTargetPreview();
      }

      private void listBoxSearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
         // The call is placed only when the double-click lands on a list item that is the selected
         // entry; focus returns to the search box in every case.
         ListBoxItem myLBItem = DragDrop.HitTestHelper_FindAncestor(sender as ListBox, typeof(ListBoxItem), null) as ListBoxItem;
         if (myLBItem != null && myLBItem.DataContext == viewModel.SelectedItem) {
            DoubleClickAction();
         }
         SwSearchSetFocusOnSearchBox();
      }

      private void listBoxSearchResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
         SwSearchSetFocusOnSearchBox();
      }

      private void moveLeftButton_Click(object sender, RoutedEventArgs e) {
         e.Handled = true;
         Button btn = sender as Button;
         // Only an int CommandParameter is handed to the view model; the dial preview is then
         // recomputed from the current selection.
         if (btn != null && typeof(int) == btn.CommandParameter.GetType()) {
            viewModel.LNumButtonClick((int)btn.CommandParameter);
            UpdateDialTargetPreview();
         }
         SwSearchSetFocusOnSearchBox();
      }

      private void moveRightButton_Click(object sender, RoutedEventArgs e) {
         Button btn = sender as Button;
         if (btn != null && typeof(int) == btn.CommandParameter.GetType()) {
            viewModel.RNumButtonClick((int)btn.CommandParameter);
            UpdateDialTargetPreview();
         }
         SwSearchSetFocusOnSearchBox();
      }

      private void Detail_mail_Click(object sender, System.Windows.RoutedEventArgs e) {
         // Opens the selected entry's mail value through WebClick, then returns focus to the
         // search box.
         WebClick("mail");
         SwSearchSetFocusOnSearchBox();
      }

      private void Detail_url_Click(object sender, System.Windows.RoutedEventArgs e) {
         WebClick("url");
         SwSearchSetFocusOnSearchBox();
      }

      private void borderDetails_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      }

      #region DragDrop

      private void GridSearchRes_DragEnter(object sender, DragEventArgs e) {
         DragDrop.DragEnter(this, sender, e);
      }

      private void GridSearchRes_DragLeave(object sender, DragEventArgs e) {
         DragDrop.DragLeave(sender, e);
      }

      private void GridSearchRes_DragOver(object sender, DragEventArgs e) {
         // While a call is dragged over the list, the entry under the pointer becomes the
         // selection, so the drop target computed from SelectedItem follows the pointer.
         ListBoxItem myLBItem = DragDrop.HitTestHelper_FindAncestor(listBoxSearchResult, typeof(ListBoxItem), null) as ListBoxItem;
         SearchResultLdapEntry tmp = (myLBItem != null) ? myLBItem.DataContext as SearchResultLdapEntry : null;
         if (tmp != null && viewModel.SelectedItem != tmp) {
            viewModel.SelectedItem = tmp;
         }
         DragDrop.DragOver(sender, e);
      }

      private void GridSearchRes_Drop(object sender, DragEventArgs e) {
         DragDrop.Drop(this, e);
      }
      #endregion

      /// <summary>
      /// Routes edit-mode changes of editable text blocks; Enter only counts as an edit when the
      /// text differs from the saved text.
      /// </summary>
      private void MyEditableTextBlockModeChanged(object sender, RoutedEventArgs e) {
         e.Handled = true;
         MyEditableTextBlockModeChangedArgs args = e as MyEditableTextBlockModeChangedArgs;
         if (args != null) {
            switch (args.modeEvent) {
               case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.EnterPressed:
                  if (args.curText != args.savText) {
                     HandleTextBlockEdited(args.name, args.curText, args.savText);
                  }
                  break;
               case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.Editing:
                  HandleTextBlockEditing(args.name);
                  break;
               case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.NonEditing:
                  HandleTextBlockNonEditing(args.name);
                  break;
            }
         }
      }

      /// <summary>
      /// Clearing the text raises TextChanged, which empties the results; focus is then handed back
      /// through the switchboard app.
      /// </summary>
      private void eraseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
         SwSearchClearResults();
         swApp.TrySearchSetInputFocus();
      }

      private void SearchByDepartment_ToolTipOpening(object sender, ToolTipEventArgs e) {
         Button btn = sender as Button;
         if (ttSearchByDepartment == null) {
            // Joins a localized prefix with the localized name of the department attribute.
            ttSearchByDepartment = pelvovo.util.ResMan.GetString("strTipSearchBy") + " " + GetLocalizedAttributeDescription(pelvovo.ldap.ILdapAttribute.department);
         }
         btn.ToolTip = ttSearchByDepartment;
      }

      /// <summary>
      /// Each opening rebuilds the tooltip from the captured base text plus the current search
      /// info, e.g. base "Search" and info "3 entries" gives "Search:" followed by a line break and
      /// "3 entries".
      /// </summary>
      private void Search_ToolTipOpening(object sender, ToolTipEventArgs e) {
         FrameworkElement fe = sender as FrameworkElement;
         if (stringSearchInfoToolTip == null) {
            stringSearchInfoToolTip = fe.ToolTip as string;
         }
         string tip = stringSearchInfoToolTip;
         if (!string.IsNullOrEmpty(viewModel.SearchInfo)) {
            tip += string.Format(":\r\n{0}",viewModel.SearchInfo);
         }
         fe.ToolTip = tip;
      }

      /// <summary>
      /// Fills the split button with the view model's search indexes; called from the button's
      /// Loaded event, which is when the reference becomes available.
      /// </summary>
      private void SetDropDownItems() {
         if (splitButton == null) {
            // check if we already have a reference (from the Loaded-Event)
            return;
         }
         if (viewModel != null) {
            splitButton.SetDropDownItems(viewModel.LDAPSearchIndexes);
         }
      }

      private void SearchIndexSplitButton_Loaded(object sender, RoutedEventArgs e) {
         e.Handled = true;
         splitButton = sender as MySplitButton;
         SetDropDownItems();
      }

      private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e) {
      }
      #endregion

      #region IDropHelper
      #region dropContext
      /// <summary>
      /// Stores whatever context the drag-and-drop helper assigns; this control does not read it
      /// itself.
      /// </summary>
      public object dropContext {
         get { return _dropContext; }
         set { _dropContext = value; }
      }
      #endregion
      #endregion


      #region ctor, init, switchboard-interface impl
      /// <summary>
      /// Wires the control to the main window, view model and LDAP object. The config and closing
      /// callbacks are registered only when the main window is a Window1.
      /// </summary>
      private void Startup() {
         if (System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow.GetType() == typeof(Window1)) {
            swApp = (ISwitchboardApp)System.Windows.Application.Current.MainWindow;
         }
         borderDetails.Visibility = Visibility.Collapsed;
         viewModel = new SearchLdapControlViewModel(this);
         // The view model becomes the binding source for the XAML.
         this.DataContext = viewModel;
         // Starts from an empty search box, empty previews and no running search.
         SwSearchClearResults();
         if (swApp != null) {
            swApp.Add_SwNotify_NewConfig(new SwNotify_NewConfig(this.SwNotify_NewConfig));
            swApp.Add_SwAppClosing(new SwAppClosing(this.SwNotify_AppClosing));
         }
         // Creating the LDAP object with this control as its GUI target is how search responses,
         // warnings and errors come back to the ILdapGui methods below.
         ldap = pelvovo.ldap.ILdapUtil.Create(this);
      }

      /// <summary>
      /// Called on each new configuration: the "query" value is parsed as XML into ldapConfig; a
      /// missing or non-string value leaves ldapConfig null.
      /// </summary>
      public void SwNotify_NewConfig() {
         string xml = (swApp.pbx.ConfigGetValue("query") as string);
         if (xml != null) {
            ldapConfig = pelvovo.ldap.ILdapUtil.ConfigFromXml(xml);
         }
         else {
            ldapConfig = null;
         }
         if (ldapConfig != null) {
            // Shows the configured name attributes as filter-term preview with no input yet,
            // joined by a space.
            viewModel.SetFilterTermsPreview(ldapConfig.nameAttrs, null, ' ', ldapConfig);
         }
      }

      public void SwNotify_AppClosing() {
         Close();
      }
      #endregion

      #region ILdapGui
      /// <summary>
      /// userState is the searchContext sent with the query. A different value means a newer query
      /// is already running, so the response is dropped and the progress animation is left running
      /// for that newer query. A null user state skips this check.
      /// </summary>
      public void LdapGuiOnSearchResponse(object ctx, object userState) {
         if (userState != null) {
            int ldapSearchContext = (int)userState;
            if (this.searchContext != ldapSearchContext) {
               if (pelvovo.util.Tracer.traceToBuf) {
                  pelvovo.util.Tracer.WriteLine("Ldap: Late Response, ctx={0} cur-ctx={1}",ldapSearchContext,this.searchContext);
               }
               return;
            }
         }

         viewModel.progress.StopAnimation();
         viewModel.SetIsSearching(false);

         // Each returned object becomes one entry: its display text comes from the config, then
         // the attribute cursor is rewound and every attribute is mapped to a type and semantic
         // through the config's attribute pool before the entry processes it.
         while (ldap.GetNextObject(ctx)) {
            string currentObject = ldap.CalcDisplayFromForwardResponse(ldapConfig, ctx);
            ldap.RewindAttributes(ctx);
            // The position passed is the number of entries before this one is added.
            SearchResultLdapEntry currentEntry = new SearchResultLdapEntry(currentObject, viewModel.Entries.Count);
            string attrName;
            string attrValue;
            while (ldap.GetNextAttribute(ctx, out attrName, out attrValue)) {
               pelvovo.ldap.ILdapAttribute ldapAttrType = ldapConfig.attrPool.GetAttributeTypeByName(attrName);
               pelvovo.ldap.ILdapAttributeSemantic ldapAttrSemantic = ldapConfig.attrPool.GetAttributeSemanticByType(ldapAttrType);
               currentEntry.ProcessAttribute(ldapAttrType, ldapAttrSemantic, attrValue);
            }
            // create short-display
            if (currentEntry.sn != null && currentEntry.givenName != null) {
               currentEntry.DisplayShort = currentEntry.givenName + " " + currentEntry.sn;
            }
            else {
               currentEntry.DisplayShort = currentEntry.Display;
            }
            viewModel.Entries.AddAndPostprocess(currentEntry, ldapConfig);
         }
         // The result message depends on the count; the list is only sorted when it holds more
         // than one entry.
         if (viewModel.Entries.Count == 0) {
            viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapZeroEntries");
         }
         else if (viewModel.Entries.Count == 1) {
            viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapOneEntry");
         }
         else if (viewModel.Entries.Count > 1) {
            viewModel.Entries.Sort();
            viewModel.SearchInfo = string.Format(pelvovo.util.ResMan.GetString("strFormatLdapManyEntries"), viewModel.Entries.Count);
         }
      }

      /// <summary>
      /// Warnings count only while a search is in progress, i.e. while the progress animation runs;
      /// otherwise they are ignored.
      /// </summary>
      public void LdapGuiLogWarning(string info, System.Exception exc) {
         if (!viewModel.progress.IsRunning) {
            return;
         }
         viewModel.progress.StopAnimation();
         viewModel.SetIsSearching(false);
         swApp.GuiLogWarning(info, exc);
      }

      /// <summary>
      /// Like warnings, errors are ignored unless a search is running. Exceeding the size limit
      /// shows a message quoting querySizeLimit (e.g. "More than 50 entries"); any other error
      /// shows the text supplied by the library.
      /// </summary>
      public void LdapGuiResponseError(string info, pelvovo.ldap.ILdapResponseCode resultCode) {
         if (!viewModel.progress.IsRunning) {
            return;
         }
         viewModel.progress.StopAnimation();
         viewModel.SetIsSearching(false);
         if (resultCode == pelvovo.ldap.ILdapResponseCode.LDAP_RES_SIZELIMITEXCEEDED) {
            viewModel.SearchInfo = "More than " + querySizeLimit + " entries";
         }
         else {
            viewModel.SearchInfo = info;
         }
      }
      #endregion

      #region ISwitchboardSearch
      /// <summary>
      /// Only e164 is computed; guid, cn and h323 are always returned as null. Priority: the dial
      /// text block's preview while it is in edit mode, then the selected entry's number converted
      /// to a dialable form, then digits taken from the search text.
      /// </summary>
      public void SwSearchGetTargetForOutgoingCall(ref string guid, ref string e164, ref string cn, ref string h323) {
         guid = null;
         e164 = null;
         cn = null;
         h323 = null;
         bool calcFull = false;

         SearchResultLdapEntry currentLdapObject = viewModel.SelectedItem as SearchResultLdapEntry;
         if (currentLdapObject != null && currentLdapObject.SelectedNumber != null && currentLdapObject.SelectedNumber.Number != null) {
            e164 = ldapConfig.TryDialableNumberFromInternationalNumber(currentLdapObject.SelectedNumber.Number);
            calcFull = true;
         }

         // extend with user-input if in edit-mode -- or if we have no complete selected number
         if (DialTextBlock.IsInEditMode) {
            // In edit mode the preview text wins, even over a number taken from the selected
            // entry.
            e164 = pelvovo.util.Util.DiallableNumber(viewModel.DialTargetPreview);
            return;
         }
         if (calcFull) {
            return;
         }
         // Reached only when no entry number was found; a non-empty dialable number from the
         // search text becomes the target.
         string tmp = pelvovo.util.Util.DiallableNumber(searchTextBox.Text);
         if (!string.IsNullOrEmpty(tmp)) {
            e164 = tmp;
         }  
      }

      /// <summary>
      /// Clearing the text triggers TextChanged, which empties the results; the filter preview is
      /// hidden and the searching state reset.
      /// </summary>
      public void SwSearchClearResults() {
         searchTextBox.Text = null;
         ClearSearchByInfos();
         viewModel.SetIsSearching(false);
         viewModel.FilterPreviewVisiblity = Visibility.Collapsed;
      }

      public void SwSearchClear() {
         SwSearchClearResults();
         // Entries are cleared explicitly because, if the text was already empty, setting it again
         // raises no TextChanged.
         viewModel.Entries.Clear();
         ClearSearchByInfos();
      }

      // ISwitchBoardUserInfoHandler
      public void GuiUserDBUpdate(string ip, string location, pelvovo.pbx.IUser user, pelvovo.pbx.IUserDBUpdateAction action, pelvovo.pbx.IGroup[] oldGroups) {
      }
      #endregion

      #region for when Window1 closes:
      /// <summary>
      /// Called when the app closes; releases the LDAP object's state.
      /// </summary>
      internal void Close() {
         if (ldap != null) {
            ldap.Clear();
         }
      }
      #endregion

      #region ISwitchboardSearchHandler
      /// <summary>
      /// Focuses now and arms the shared timer with the short interval to focus again once more;
      /// resetFocus keeps it from being rearmed while pending. Arming the timer here replaces a
      /// pending debounced search, and that tick only restores focus.
      /// </summary>
      public void SwSearchSetFocusOnSearchBox() {
         searchTextBox.Focus();
         if (!resetFocus) {
            resetFocus = true;
            DelayTimerStart();
         }
      }

      public void SwSearchSingleObjectDetails(string location, string e164, string cn, string h323) {
      }

      public void SwVisibilityChanged() {
         if (System.Windows.Visibility.Visible == this.Visibility) {
            // Assigns the current search index to itself so the view model's setter runs again
            // whenever the control becomes visible.
            viewModel.SelectedLDAPSearchIndex = viewModel.SelectedLDAPSearchIndex;
         }
      }

      /// <summary>
      /// Returns null when there is no LDAP object or it reports nothing; otherwise the stats get a
      /// header, e.g. "x" becomes a line break, "Search-Ldap Stats:" and "x".
      /// </summary>
      public string GetSupportStatistics() {
         string res = null;
         if (ldap != null) {
            res += ldap.GetSupportStatistics();
         }
         if (res != null) {
            res = "\r\nSearch-Ldap Stats:" + res;
         }
         return res;
      }
      #endregion
      #region from DropDownSearchBox 

      /// <summary>
      /// Starts a search by an attribute of the selected entry, named by the command parameter;
      /// only department is handled. With the AttributeList index the value is turned into user
      /// input joined with '*', otherwise the raw value is used. The search runs at once, without
      /// the debounce, and all exceptions are swallowed.
      /// </summary>
      internal void SearchLDAPAttribute_Command_Executed(object sender, ExecutedRoutedEventArgs e) {
         try {
         string whichAttrString = e.Parameter as string;
         string data = null;
         pelvovo.ldap.ILdapAttribute attrType = pelvovo.ldap.ILdapAttribute.UNKNOWN;
         e.Handled = true;
         if (whichAttrString != null) {
            SearchResultLdapEntry curSelItem = viewModel.SelectedItem as SearchResultLdapEntry;
            if (curSelItem != null) {
               string newSearch = null;
               attrType = ldapConfig.attrPool.GetAttributeTypeByName(whichAttrString);
               switch (attrType) {
                  case pelvovo.ldap.ILdapAttribute.department:
                     data = curSelItem.Detail_department;
                     break;
               }
               if (data != null){
                  if(viewModel.SelectedLDAPSearchIndex == ILDAPSearchIndex.AttributeList){
                     char join_op = '*';
                     newSearch = ldapConfig.UserInputFromFilter(attrType,data,join_op);
                  }else{
                     newSearch = data;
                  }
               }
               // A new search equal to lastSearch is not started again.
               if (newSearch != null && !newSearch.Equals(lastSearch)) {
                  SwSearchClearResults();
                  ClearResults();  // viewModel.Entries.clear()
                  // The text is set after clearing so the box shows what was searched; the search
                  // itself is started directly below.
                  searchTextBox.Text = newSearch;   
                  LdapSearchBySingleAttribute(searchTextBox.Text,attrType);
               }
            }
         }
         }
         catch {
         }
      }

      
      #endregion


      #region GuiHelper
      internal void ClearResults() {
         // remove view-model result
         if (viewModel.Entries != null) {
            viewModel.Entries.Clear();
         }
      }

      /// <summary>
      /// Resets every feedback field of the view model: filter terms, filter preview, dial target
      /// and search info.
      /// </summary>
      private void ClearSearchByInfos() {
         // remove search-by feedback
         viewModel.ClearFilterTermsPreview();
         viewModel.SearchFilterPreview = null;
         viewModel.DialTargetPreview = null;
         viewModel.SearchInfo = null;
      }

      /// <summary>
      /// Uses only the e164 part of the outgoing-call target for the preview.
      /// </summary>
      private void UpdateDialTargetPreview() {
         string guid = null;
         string e164 = null;
         string cn = null;
         string h323 = null;
         SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref cn, ref h323);
         viewModel.DialTargetPreview = e164;
      }

      #endregion

      #region Input handling

      /// <summary>
      /// Keys with any modifier are ignored. Up and Down move the selection; Right and Left with
      /// the caret at the end of the text cycle the selected entry's numbers instead of moving the
      /// caret; all other keys restart the search debounce.
      /// </summary>
      internal void SearchKeyInput(TextBox txtBox, string input, KeyEventArgs e) {
         SearchResultLdapEntry currentLdapObject = null;
         ModifierKeys mod = Keyboard.Modifiers;
         if (mod != ModifierKeys.None) {
            return;
         }
         switch (e.Key) {
            case Key.Up:
               ProceedSelectedItem(true);
               break;
            case Key.Down:
               ProceedSelectedItem(false);
               break;
            case Key.Right:
               if (txtBox.Text != null && txtBox.Text.Length == txtBox.CaretIndex) {
                  currentLdapObject = viewModel.SelectedItem as SearchResultLdapEntry;
                  // With no selected entry, Right at the end of the text does nothing and no
                  // search is started.
                  if (currentLdapObject == null) {
                     break;
                  }
                  currentLdapObject.RNumButtonClick();
                  UpdateDialTargetPreview();
                  break;
               }
               DelaySearchFromInput(input);
               break;
            case Key.Left:
               if (txtBox.Text != null && txtBox.Text.Length == txtBox.CaretIndex) {
                  currentLdapObject = viewModel.SelectedItem as SearchResultLdapEntry;
                  if (currentLdapObject != null) {
                     currentLdapObject.LNumButtonClick();
                     UpdateDialTargetPreview();
                  }
                  // By key-up the caret has already moved left; putting it back at the end lets
                  // repeated Left presses keep cycling numbers.
                  txtBox.CaretIndex = txtBox.Text.Length; // undo caret-change
                  break;
               }
               DelaySearchFromInput(input);
               break;
            default:
               DelaySearchFromInput(input);
               break;
         }
         e.Handled = true;
      }

      /// <summary>
      /// Each call restarts the 500 ms countdown, so the search runs only after typing pauses;
      /// empty input stops the timer instead.
      /// </summary>
      private void DelaySearchFromInput(string input) {
         if (input.Length >= 1) {
            DelayTimerStart();
         }
         else {
            DelayTimerStop();
         }
      }

      /// <summary>
      /// Searching needs an LDAP object plus a parsed configuration that reports itself valid.
      /// </summary>
      private bool isLdapOk() {
         return (ldap != null && ldapConfig != null && ldapConfig.isConfigOk);
      }

      /// <summary>
      /// Builds a filter from the search text and sends it. Input that already looks like an LDAP
      /// filter is sent unchanged. Otherwise a plain number is treated as a dial target and not
      /// searched, unless the first name attribute uses the MetaAsOneEqualityTerm semantic. The
      /// selected search index picks full-text or normal filter building.
      /// </summary>
      private void LdapSearch(string input) {
         if (!isLdapOk()) {
            viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapConfigNotOk");
            return;
         }
         // only remove leading and trailing white-spaces (hyphen is included)
         string filter = null;
         string normalizedInput = null;
         char joinOperator = ' ';

         if (!String.IsNullOrEmpty(input)) {
            input = input.Trim();
         }
         if (!String.IsNullOrEmpty(input)) {
            if (pelvovo.ldap.ILdapUtil.LooksLikeLDAPFilter(input)) {
               filter = input;
            }
            else {
               // The semantic of the first configured name attribute decides whether number-only
               // input may still be searched.
               pelvovo.ldap.ILdapAttribute nameType = ldapConfig.attrPool.GetAttributeTypeByName(ldapConfig.nameAttrs[0]);
               pelvovo.ldap.ILdapAttributeSemantic nameSemantic = ldapConfig.attrPool.GetAttributeSemanticByType(nameType);
               if (nameSemantic != pelvovo.ldap.ILdapAttributeSemantic.MetaAsOneEqualityTerm) {
                  string dialNum = pelvovo.util.Util.DiallableNumber(input);
                  if (dialNum != null) {  // check if this is not a number only else go on...
                     // Number-only input is shown as the dial target with an explanatory message,
                     // and no query is sent.
                     viewModel.DialTargetPreview = dialNum;
                     viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strNumberInputNoSearch");
                     viewModel.ClearFilterTermsPreview();
                     return;
                  }
               }
               // normalize input 
               if (viewModel.SelectedLDAPSearchIndex == ILDAPSearchIndex.FullText) {
                  filter = ldapConfig.Fulltext_FilterFromUserInput(input, ref joinOperator);
                  viewModel.FilterPreviewVisiblity = Visibility.Collapsed;
                  viewModel.ClearFilterTermsPreview();
               }
               else {
                  filter = ldapConfig.FilterFromUserInput(input, ref normalizedInput, ref joinOperator);  // this is where it all happens
                  viewModel.SetFilterTermsPreview(ldapConfig.nameAttrs, normalizedInput, joinOperator, ldapConfig);
               }
            }
         } 

         // Input of at most one character only shows the input prompt, except "*", which is
         // searched: "a" shows the prompt, "*" and "ab" go on. Empty or whitespace-only input also
         // lands here after trimming.
         if ((input == null || input.Length <= 1)) {  // input.Length >= 1 would also be possible and hide search-info while only numbers are dialled
            bool showInfo = true;
            if (input != null && 0 == string.Compare("*", input)) {
               showInfo = false;
            }
            if (showInfo) {
               viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapInput"); 
               return;
            }
          }
         // A filter equal to lastSearch is not sent again; the filter preview is cleared instead.
         if (filter != null && !filter.Equals(lastSearch)) {
            ClearResults();
            TxQuery(filter);
         }else{
            viewModel.SearchFilterPreview = null;
         }
      }

      /// <summary>
      /// Same flow as LdapSearch, but the input is not trimmed and is never treated as a dial
      /// number. In full-text mode the filter is a single term on the given attribute, and the
      /// preview shows just that attribute with a '\x0' join. Here even "*" only shows the prompt.
      /// </summary>
      private void LdapSearchBySingleAttribute(string input, pelvovo.ldap.ILdapAttribute attrType) {
         if (!isLdapOk()) {
            viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapConfigNotOk");
            return;
         }
         string filter = null;
         string normalizedInput = null;
         char joinOperator = ' ';

         if (!String.IsNullOrEmpty(input)) {
            if (pelvovo.ldap.ILdapUtil.LooksLikeLDAPFilter(input)) {
               filter = input;
            }else{
               if (viewModel.SelectedLDAPSearchIndex == ILDAPSearchIndex.FullText) {
                  filter = pelvovo.ldap.ILdapUtil.MakeFilterTerm(attrType,input,true);
                  string[] searchAttributes = new string[]{attrType.ToString()};
                  normalizedInput = input;
                  viewModel.SetFilterTermsPreview(searchAttributes,normalizedInput,'\x0', ldapConfig);
                  viewModel.FilterPreviewVisiblity = Visibility.Visible;
               }else{
                  filter = ldapConfig.FilterFromUserInput(input, ref normalizedInput, ref joinOperator);  // this is where it all happens
                  viewModel.SetFilterTermsPreview(ldapConfig.nameAttrs, normalizedInput, joinOperator, ldapConfig);
               }
            }
         } 
         if ((input == null || input.Length <= 1)) {  // input.Length >= 1 would also be possible and hide search-info while only numbers are dialled
            viewModel.SearchInfo = pelvovo.util.ResMan.GetString("strLdapInput"); 
            return;
         }
         if (filter != null && !filter.Equals(lastSearch)) {
            ClearResults();
            TxQuery(filter);
         }else{
            viewModel.SearchFilterPreview = null;
         }
      }


      /// <summary>
      /// Merges the filter with the configured one, stores the result as lastSearch and shows ".."
      /// until a response arrives. searchContext is incremented before Query so the response
      /// carries the new value.
      /// </summary>
      private void TxQuery(string filter) {
         if (filter == null || !isLdapOk()) {
            return;
         }
         filter = ldapConfig.MergeFilters(filter);
         lastSearch = filter;
         viewModel.SearchInfo = "..";
         viewModel.SetIsSearching(true);
         viewModel.progress.StartAnimation();
         searchContext++;
         ldap.Query(ldapConfig.server, ldapConfig.port, ldapConfig.ldapTLS, ldapConfig.user, ldapConfig.password, ldapConfig.baseDN, filter, ldapConfig.queryAttributeList, querySizeLimit, searchContext);
         // Marks the LDAP search as the last active search screen in the switchboard app.
         swApp.lastActiveSearchScreen = ISearchScreen.LdapSearch;
      }
       
      /// <summary>
      /// With no selection the first entry is selected whatever the direction. Otherwise the
      /// selection moves one place with no wrap-around: with 3 entries and index 2 selected, Down
      /// gives 3, which is out of range, so nothing changes.
      /// </summary>
      private void ProceedSelectedItem(bool up) {
         if (viewModel.Entries.Count <= 0) {
            return;
         }
         SearchResultLdapEntry selItem = viewModel.SelectedItem as SearchResultLdapEntry;
         int index = -1;   // index will point on current element..
         if (selItem == null) {
            index = 0;
         }
         else {
            index = up ? selItem.ListIndex - 1 : selItem.ListIndex + 1;
         }
         if (index >= 0 && index < viewModel.Entries.Count) {
            viewModel.SelectedItem = viewModel.Entries[index];
            listBoxSearchResult.ScrollIntoView(viewModel.SelectedItem);
         }
      }

      /// <summary>
      /// Needs a main user. Calls the outgoing target through the PBX without auto-answer, then
      /// clears the search and refocuses the box; with no target nothing happens.
      /// </summary>
      private void DoubleClickAction() {
         if (swApp == null || swApp.mainUser == null) {
            return;
         }
         string guid = null;
         string e164 = null;
         string cn = null;
         string h323 = null;
         SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref h323, ref cn);
         if (e164 != null || cn != null || h323 != null) {
            bool isAutoAnswer = false;
            swApp.pbx.PbxCallAsync(swApp.mainUser.handle, h323, e164, cn, isAutoAnswer);
            SwSearchClearResults();
            SwSearchSetFocusOnSearchBox();
         }
      }

      private void WebClick(string what) {
         try {
            SearchResultLdapEntry curSelItem = viewModel.SelectedItem as SearchResultLdapEntry;
            if (curSelItem != null) {
               string webSearch = null;
               if ("mail".Equals(what)) {
                  webSearch = curSelItem.Detail_mail;
                  if (webSearch != null && webSearch.Contains("@")) {
                     webSearch = webSearch.Replace(" ", "");
                     if (!webSearch.StartsWith("mailto:",StringComparison.CurrentCultureIgnoreCase)) {
                        webSearch = "mailto:" + webSearch;
                     }
                  }
               }else if ("url".Equals(what)) {
                  webSearch = curSelItem.Detail_url;
               }
               if (webSearch != null && webSearch.Length > 0 && ' ' != webSearch[0]) {
                  webSearch = webSearch.Replace(" ", "");
                  Uri webUri;
                  if (!Uri.TryCreate(webSearch, UriKind.Absolute, out webUri) && "url".Equals(what)
                     && Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + webSearch, UriKind.Absolute, out webUri)) {
                     webSearch = webUri.OriginalString;
                  }
                  // A mail value without "@" gets no mailto prefix, so it fails this check and
                  // nothing is opened.
                  if (!IsWebLinkScheme(webUri, what)) {
                     return;
                  }
                  if (pelvovo.util.Tracer.traceToBuf) {
                     pelvovo.util.Tracer.WriteLine("Shell Command: cmd='{0}'", webSearch);
                  }
                  System.Diagnostics.Process.Start(webSearch);
               }
            }
         }
         catch {
         }
      }

      /// <summary>
      /// Returns false for a null URI; mail accepts only the mailto scheme, url only http or https,
      /// compared without regard to case.
      /// </summary>
      private static bool IsWebLinkScheme(Uri uri, string what) {
         if (uri == null) {
            return false;
         }
         if ("mail".Equals(what)) {
            return Uri.UriSchemeMailto.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase);
         }
         return Uri.UriSchemeHttp.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)
            || Uri.UriSchemeHttps.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// handler for delayed search starts
      /// </summary>
      private void DelayTimerStart() {
         // Stopping first makes every call restart the countdown. The timer is created once with
         // the normal interval; the short interval is used while a focus restore is pending and is
         // set back to normal in the tick.
         DelayTimerStop();
         if (delayTimer == null) {
            delayTimer = new System.Windows.Threading.DispatcherTimer();
            delayTimer.Tick += new EventHandler(DelayTimer_Tick);
            delayTimer.Interval = normalTick;
         }
         if (resetFocus) {
            delayTimer.Interval = quickTick;
         }
         delayTimer.Start();
      }
      /// <summary>
      /// handler for delayed search starts
      /// </summary>
      private void DelayTimerStop() {
         if (delayTimer != null) {
            delayTimer.Stop();
         }
      }

      /// <summary>
      /// Each tick stops the timer, so it fires at most once per start. A pending focus restore
      /// refocuses the box; otherwise the search runs only when the LDAP screen is the current
      /// search screen. Exceptions are logged through the switchboard app.
      /// </summary>
      private void DelayTimer_Tick(object sender, EventArgs e) {
         try {
            if (resetFocus) {
               DelayTimerStop();
               delayTimer.Interval = normalTick;
               searchTextBox.Focus();
               resetFocus = false;
            }
            else {
               DelayTimerStop();
               if (swApp.currentSearchScreen == ISearchScreen.LdapSearch) {
                  LdapSearch(searchTextBox.Text);
               }
            }
         }
         catch (Exception ex) {
            swApp.GuiLogException("Ldap Search", ex);
         }
      }

      #endregion

      #region Kontrollausgaben in MyEditableTextBlockControls

      private void HandleTextBlockEdited(string what, string cur, string old) {
         if (what == null) {
            return;
         }
         // A finished edit of a block whose name starts with "DialTextBlock" runs the Connect
         // command with the dial text block as target.
         if (what.StartsWith("DialTextBlock")) {
            SwitchboardCommands.Connect.Execute(null, this.DialTextBlock);
         }
      }
      private void HandleTextBlockEditing(string what) {
      }

      private void HandleTextBlockNonEditing(string what) {
         if (what == null) {
            return;
         }
         // Leaving edit mode on the dial text block hands input focus back to the search.
         if (what.StartsWith("DialTextBlock")) {
            swApp.TrySearchSetInputFocus();
         }
      }

      private void ToggleClearButtonVisibility(){
         // The erase button is shown only while the search box holds text.
         if (string.IsNullOrEmpty(searchTextBox.Text)){
            eraseButton.Visibility = System.Windows.Visibility.Collapsed;
         }else{
            eraseButton.Visibility = System.Windows.Visibility.Visible;
         }
      }

      #endregion
      #region ppl
      public string GetLocalizedAttributeDescription(pelvovo.ldap.ILdapAttribute attr) {
         // Uses the enum-to-localized-string converter to get the display name of an attribute.
         return conv.Convert(attr, typeof(string), null, null) as string;
      }
      #endregion

      #region IDropHelper
      /// <summary>
      /// Accepts the same calls as DragDrop_IsDroppable: incoming active, waiting-queue and parked
      /// calls, and outgoing calls still alerting. If a target can be computed the call is
      /// redirected or parked to it and the search is cleared.
      /// </summary>
      public void DragDrop_PerformDrop(object data) {
         DragDropData ddd = data as DragDropData;

         // PertformDrop if LHS is suitable type
         CallEntry callEntry = ddd != null ? ddd.data as CallEntry : null;
         if (callEntry != null && swApp != null && swApp.pbx != null) {
            // check LHS Call type
            bool drop = false;
            if (typeof(ActiveCallInEntry) == ddd.data.GetType() 
               || typeof(WQCallEntry) == ddd.data.GetType() 
               || typeof(ParkedCallEntry) == ddd.data.GetType()) {
               drop = true;
            }
            else if (typeof(ActiveCallOutEntry) == ddd.data.GetType() && callEntry != null && callEntry.CallState == (int)pelvovo.pbx.ICallState.ALERT) {
               drop = true;
            }
            if (drop) {
               string guid = null;
               string e164 = null;
               string cn = null;
               string h323 = null;
               SwSearchGetTargetForOutgoingCall(ref guid, ref e164, ref cn, ref h323);
               if (e164 != null || h323 != null || cn != null) {
                  swApp.CallRedirectOrPark(callEntry,guid, cn, e164, h323);
                  SwSearchClearResults(); 
               }
            }
         }
      }

      /// <summary>
      /// Returns true for the same call kinds PerformDrop accepts, and sets the drag tip to the
      /// blind-transfer hint, with the current dial target appended when one is shown.
      /// </summary>
      public bool DragDrop_IsDroppable(object data, ref string dragTip) {
          DragDropData ddd = data as DragDropData;
          if (ddd != null && ddd.data != null) {
             bool is_droppable = false;
             if (typeof(ActiveCallInEntry) == ddd.data.GetType() 
                || typeof(WQCallEntry) == ddd.data.GetType() 
                || typeof(ParkedCallEntry) == ddd.data.GetType()) {
                 is_droppable = true;
             }
             else if (typeof(ActiveCallOutEntry) == ddd.data.GetType()) {
                CallEntry callEntry = ddd.data as CallEntry;
                if (callEntry != null && callEntry.CallState == (int)pelvovo.pbx.ICallState.ALERT) {
                   is_droppable = true;
                }
             }
             if (is_droppable) {
                dragTip = pelvovo.util.ResMan.GetString("strTipDragBlindTransfer");
                // if an destination is known print 
                if (viewModel.DialTargetPreview != null) {
                   dragTip = dragTip + string.Format(". {0}: {1}", pelvovo.util.ResMan.GetString("strDestination"), viewModel.DialTargetPreview);
                }
                return true;
             }
          }
          return false;
      }
      #endregion
      
      #region persistence

      public void SetDefaultPersistenceInfo() {
         viewModel.SetDefaultPersistenceInfo();
      }

      /// <summary>
      /// Writes one guistate element named by the name field, holding the column width and the
      /// search index as its enum name. ReadPersistenceInfo looks for it under
      /// switchboard/guistates, so parent has to be that node for the value to be read back.
      /// </summary>
      public void WritePersistenceInfo(System.Xml.XmlDocument doc, System.Xml.XmlNode parent) {
         System.Xml.XmlNode guiSettings = doc.CreateNode(System.Xml.XmlNodeType.Element, "guistate", null);
         System.Xml.XmlAttribute attrName = doc.CreateAttribute("name");
         attrName.Value = name;
         guiSettings.Attributes.Append(attrName);
         pelvovo.util.Util.WriteAttribute_Double(doc,guiSettings,"widthCol1",viewModel.WidthCol1);
         attrName = doc.CreateAttribute("selectedSearchIndex");
         attrName.Value = viewModel.SelectedLDAPSearchIndex.ToString();
         guiSettings.Attributes.Append(attrName);
         parent.AppendChild(guiSettings);
      }

      /// <summary>
      /// Only the first matching guistate element is read. Each attribute is parsed on its own, so
      /// a bad value is logged and skipped without stopping the others; the search index is parsed
      /// case-insensitively.
      /// </summary>
      public void ReadPersistenceInfo(System.Xml.XmlDocument doc) {
         XmlNodeList myNodeState = doc.SelectNodes("//switchboard/guistates/guistate[@name='" + name + "']");
         if (myNodeState != null && myNodeState.Count >= 1) {
            foreach (XmlAttribute attrGuiState in myNodeState[0].Attributes) {
               try {
                  if ("widthCol1".Equals(attrGuiState.Name)) {
                     viewModel.WidthCol1 = pelvovo.util.Util.ReadAttribute_Double(attrGuiState.Value);
                  }else if ("selectedSearchIndex".Equals(attrGuiState.Name)) {
                     viewModel.SelectedLDAPSearchIndex = (ILDAPSearchIndex) Enum.Parse(typeof(ILDAPSearchIndex), attrGuiState.Value, true);
                  }
               }
               catch (Exception ex) {
                  if (swApp != null) {
                     swApp.GuiLogException("Reading Persistence Info(" + name + ")", ex);
                  }
               }
            }
         }
      }
      #endregion

      /// <summary>
      /// Clearing lastSearch makes the current text search again under the new index immediately,
      /// without waiting for the debounce.
      /// </summary>
      internal void SearchLDAPIndexChanged() {
         lastSearch = null;
         string tmp = searchTextBox.Text;
         LdapSearch(tmp);
         swApp.TrySearchSetInputFocus();
      }
   }
}
