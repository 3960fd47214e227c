/*
 * View model behind the LDAP search control. It exposes the search input, dial preview, info text,
 * LED visibility, column width and the SearchResultLdapEntry results as bindable properties, and
 * owns a ProgressbarLogic on the control's progress border. The search index menu is an
 * LDAPSearchIndexEntries list with one LDAPSearchIndexEntry per ILDAPSearchIndex value. Clicking
 * one sets SelectedLDAPSearchIndex, which updates the shown caption and the filter preview
 * visibility, and then tells the parent control. Number button clicks reach result entries by list
 * index, and SearchResultLdapEntries sorts results by Display in place while keeping each moved
 * entry's ListIndex in step.
 */
using pelvovo.ldap;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace switchboard {
  public class SearchLdapControlViewModel : DependencyObject, INotifyPropertyChanged {
    /// <summary>
    /// Owning control; index menu entries use it to report a changed index.
    /// </summary>
    internal SearchLdapControl parent;
    private SearchResultLdapEntries _entries;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The main window as the app interface, or null when the main window is not exactly Window1;
    /// GetShortCutText checks for null before using it.
    /// </summary>
    private ISwitchboardApp swApp;

    private string _searchFilterPreview;
    private string _toggleButtonToolTip;
    private FilterTerms _filterTerms;
    /// <summary>
    /// Created last in the constructor. The SearchInfo setter calls it, so SearchInfo can only be
    /// assigned once construction has finished.
    /// </summary>
    internal ProgressbarLogic progress;
    private string _searchInfo;
    private ILDAPSearchIndex _selectedLDAPSearchIndex;

    // Dependency properties
    public static readonly DependencyProperty DialTargetPreviewProperty =
    DependencyProperty.Register("DialTargetPreview",
        typeof(string), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    public static readonly DependencyProperty SearchInputProperty =
    DependencyProperty.Register("SearchInput",
        typeof(string), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    public static readonly DependencyProperty SearchLEDVisibilityProperty =
      DependencyProperty.Register("SearchLEDVisibility",
        typeof(Visibility), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    public static readonly DependencyProperty SelectedItemProperty =
    DependencyProperty.Register("SelectedItem",
        typeof(Object), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    public static readonly DependencyProperty WidthCol1Property =
      DependencyProperty.Register("WidthCol1",
        typeof(string), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    // Load Search Index entries
    public static readonly DependencyProperty LDAPSearchIndexesProperty =
     DependencyProperty.Register("LDAPSearchIndexes",
      typeof(IEnumerable), typeof(SearchLdapControlViewModel),
      new UIPropertyMetadata());

    private string _selectedLDAPSearchIndexDisplay;

    private Visibility _filterPreviewVisiblity;

    public SearchResultLdapEntries Entries {
      get {
        return this._entries;
        }
      set {
        this._entries = value;
        this.NotifyPropertyChanged("Entries");
        }
      }

    public FilterTerms FilterTerms {
      get {
        return this._filterTerms;
        }
      set {
        this._filterTerms = value;
        this.NotifyPropertyChanged("FilterTerms");
        }
      }

    /// <summary>
    /// Order matters here: LDAPSearchIndexes must exist before SelectedLDAPSearchIndex is set,
    /// because that setter indexes into it for the caption. FullText is the starting index, the LED
    /// starts collapsed and the column width starts at its default.
    /// </summary>
    public SearchLdapControlViewModel(SearchLdapControl parent) {
      if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1)) {
        this.swApp = (ISwitchboardApp)Application.Current.MainWindow;
        }
      this.parent = parent;

      this.LDAPSearchIndexes = new LDAPSearchIndexEntries(this);
      this.SelectedLDAPSearchIndex = ILDAPSearchIndex.FullText;

      this.Entries = new SearchResultLdapEntries();
      this.ToggleButtonToolTip = SwitchboardCommands.ToggleSearch.Text;
      this.FilterTerms = new FilterTerms();
      this.SetDefaultPersistenceInfo();
      this.SearchLEDVisibility = Visibility.Collapsed;

      // Dereferences parent.progressBorder, so parent must be non-null and its border must already
      // exist when the view model is created.
      this.progress = new ProgressbarLogic(parent.progressBorder);
      }

    /// <summary>
    /// Gets or sets the item to be displyed in dialing drop down button.
    /// </summary>
    public string DialTargetPreview {
      get {
        return (string)GetValue(DialTargetPreviewProperty);
        }
      // Sets the dependency property and also raises PropertyChanged, so bindings through either
      // path update; SearchInput and SearchLEDVisibility follow the same pattern.
      set {
        SetValue(DialTargetPreviewProperty, value);
        this.NotifyPropertyChanged("DialTargetPreview");
        }
      }

    /// <summary>
    /// Gets or sets the searchinfo text to be displayed in search drop down window.
    /// Used for displaying ldap error messages etc.
    /// </summary>
    public string SearchInfo {
      get {
        return this._searchInfo;
        }
      // Clearing the info with null or an empty string also stops the progress animation; a
      // non-empty message leaves the animation as it is.
      set {
        if (string.IsNullOrEmpty(value)) {
          this.progress.StopAnimation();
          }
        this._searchInfo = value;
        this.NotifyPropertyChanged("SearchInfo");
        }
      }

    /// <summary>
    /// Gets or sets the Filter preview text.
    /// </summary>
    public string SearchFilterPreview {
      get {
        return this._searchFilterPreview;
        }
      set {
        this._searchFilterPreview = value;
        this.NotifyPropertyChanged("SearchFilterPreview");
        }
      }

    /// <summary>
    /// Gets or sets the search input text to be displayed in search result.
    /// </summary>
    public string SearchInput {
      get {
        return (string)GetValue(SearchInputProperty);
        }
      set {
        SetValue(SearchInputProperty, value);
        this.NotifyPropertyChanged("SearchInput");
        }
      }

    /// <summary>
    /// Gets or sets the item to be the led-symbol visibility.
    /// </summary>
    public Visibility SearchLEDVisibility {
      get {
        return (Visibility)GetValue(SearchLEDVisibilityProperty);
        }
      set {
        SetValue(SearchLEDVisibilityProperty, value);
        this.NotifyPropertyChanged("SearchLEDVisibility");
        }
      }

    /// <summary>
    /// Gets or sets the selected item in search drop down window.
    /// </summary>
    public object SelectedItem {
      get {
        return GetValue(SelectedItemProperty);
        }
      set {
        SetValue(SelectedItemProperty, value);
        }
      }

    /// <summary>
    /// Gets or sets the item to be displayed in search drop down button.
    /// </summary>
    public string ToggleButtonToolTip {
      // Appends the shortcut in parentheses, so caption "Search" with shortcut "F3" gives "Search
      // (F3)". When there is no app or no shortcut the helper returns null, and concatenating null
      // shows the caption alone.
      get {
        return this._toggleButtonToolTip + GetShortCutText(Shortcuts.ActionType.ToggleSearchDest);
        }
      set {
        this._toggleButtonToolTip = value;
        NotifyPropertyChanged("ToggleButtonToolTip");
        }
      }

    public string WidthCol1 {
      get {
        return (string)GetValue(WidthCol1Property);
        }
      set {
        SetValue(WidthCol1Property, value);
        }
      }


    public ILDAPSearchIndex SelectedLDAPSearchIndex {
      get {
        return this._selectedLDAPSearchIndex;
        }
      // The caption is found by casting the enum to int and indexing the menu list. This requires
      // the enum values to run 0, 1, 2 in the order Enum.GetValues built the list; value 2, for
      // example, shows the third entry's header. The filter preview is visible only for
      // AttributeList.
      set {
        this._selectedLDAPSearchIndex = value;
        this.SelectedLDAPSearchIndexDisplay = ((LDAPSearchIndexEntries)LDAPSearchIndexes)[(int)value].ToString();
        this.NotifyPropertyChanged("SelectedLDAPSearchIndex");
        this.FilterPreviewVisiblity = value == ILDAPSearchIndex.AttributeList ? Visibility.Visible : Visibility.Collapsed;
        }
      }

    public string SelectedLDAPSearchIndexDisplay {
      get {
        return this._selectedLDAPSearchIndexDisplay;
        }
      set {
        this._selectedLDAPSearchIndexDisplay = value;
        this.NotifyPropertyChanged("SelectedLDAPSearchIndexDisplay");
        }
      }

    public Visibility FilterPreviewVisiblity {
      get {
        return this._filterPreviewVisiblity;
        }
      set {
        this._filterPreviewVisiblity = value;
        this.NotifyPropertyChanged("FilterPreviewVisiblity");
        }
      }

    public IEnumerable LDAPSearchIndexes {
      get {
        return (IEnumerable)this.GetValue(LDAPSearchIndexesProperty);
        }
      set {
        this.SetValue(LDAPSearchIndexesProperty, value);
        }
      }

    /// <summary>
    /// Out-of-range indexes are ignored instead of throwing. A valid hit becomes SelectedItem
    /// before the entry handles the click itself.
    /// </summary>
    internal void LNumButtonClick(int index) {
      if (index < 0 || index >= this.Entries.Count) return;
      SearchResultLdapEntry entry = this.Entries[index];
      if (entry != null) {
        this.SelectedItem = entry;
        entry.LNumButtonClick();
        }
      }

    /// <summary>
    /// Same bounds check and selection as LNumButtonClick, but it forwards to the entry's
    /// RNumButtonClick.
    /// </summary>
    internal void RNumButtonClick(int index) {
      if (index < 0 || index >= this.Entries.Count) return;
      SearchResultLdapEntry entry = this.Entries[index];
      if (entry != null) {
        this.SelectedItem = entry;
        entry.RNumButtonClick();
        }
      }

    internal void SetFilterTermsPreview(String[] configTerms, String curPreview, char separator, ILdapConfig ldapConfig) {
      this.FilterTerms.Set(configTerms, curPreview, separator, ldapConfig);
      }

    internal void ClearFilterTermsPreview() {
      this.FilterTerms.ClearValues();
      }

    /// <summary>
    /// Default width applied at construction, stored as text in the WidthCol1 dependency property.
    /// </summary>
    internal void SetDefaultPersistenceInfo() {
      this.WidthCol1 = "400";
      }

    internal void SetIsSearching(bool isSearching) {
      this.SearchLEDVisibility = isSearching ? Visibility.Visible : Visibility.Collapsed;
      }
    protected void NotifyPropertyChanged(String info) {
      if (this.PropertyChanged != null) {
        this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
      }

    #region private

    /// <summary>
    /// Wraps the app's shortcut text as " (F3)", with a leading space so it can be appended to a
    /// caption. Returns null when there is no app or no shortcut.
    /// </summary>
    private string GetShortCutText(Shortcuts.ActionType action) {
      if (this.swApp != null) {
        string shortcut = this.swApp.GetShortCutText(action);
        if (shortcut == null) return null;
        return " (" + shortcut + ")";
        }
      return null;
      }

    /// <summary>
    /// Example: "0815" passes, while "+49 30" and "" fail; only the characters '0' to '9' count as
    /// digits, so other Unicode digits fail too.
    /// </summary>
    private bool AllowEdit() {
      // allow editing only if the dial target are numbers only
      if (this.DialTargetPreview == null || this.DialTargetPreview.Length <= 0) return false;

      foreach (char c in this.DialTargetPreview) {
        if (c < '0' || c > '9') return false;
        }
      return true;
      }
    #endregion
    }

  public class SearchResultLdapEntries : ObservableCollection<SearchResultLdapEntry> {
    public SearchResultLdapEntries()
      : base() {
      }
      /// <summary>
      /// Sorts by Display using the default string comparer, which compares strings
      /// culture-sensitively.
      /// </summary>
      internal void Sort()
        {
        Sort(Comparer<string>.Default);
        }

      /// <summary>
      /// Insertion sort in place: each entry is lifted out, predecessors that compare greater shift
      /// one slot right, and the entry drops into the gap. Equal Displays never shift, so their
      /// relative order is kept. For example, Displays b, c, a: at i=1, c stays; at i=2, c and then
      /// b shift right and a lands at 0, giving a, b, c. Every write goes through the indexer, so
      /// observers see replace notifications rather than moves.
      /// </summary>
      private void Sort(IComparer<string> comparer)
        {
        for (int i = 1; i < this.Count; i++)
          {
          int j;
          SearchResultLdapEntry entry = this[i];
          for (j = i; j > 0 && comparer.Compare(this[j - 1].Display, entry.Display) == 1; j--)
            {
            this[j] = this[j - 1];
            this[j].ListIndex = j;
            }
          this[j] = entry;
          this[j].ListIndex = j;
          }
        }


    /// <summary>
    /// Number entries are sorted before Add, so CollectionChanged observers already see the
    /// processed entry.
    /// </summary>
    internal void AddAndPostprocess(SearchResultLdapEntry entry, ILdapConfig ldapConfig) {
      entry.SortNumberEntries(ldapConfig);
      this.Add(entry);
      }

    }

  /// <summary>
  /// Menu item for one search index; the view model reference lets a click change the current
  /// selection.
  /// </summary>
  public class LDAPSearchIndexEntry : MenuItem {
    SearchLdapControlViewModel ldapViewModel;
    public ILDAPSearchIndex LDAPSearchIndex;

    public LDAPSearchIndexEntry(SearchLdapControlViewModel ldapViewModel, ILDAPSearchIndex searchIndex, string display) {
      this.ldapViewModel = ldapViewModel;
      this.Header = display;
      this.LDAPSearchIndex = searchIndex;

      this.Click += MenuItem_Click;
      }

    public override string ToString() {
      return this.Header.ToString();
      }

    /// <summary>
    /// Setting Handled stops the click reaching parent menu items. The order is: set the index,
    /// which updates caption and preview visibility; then tell the parent control; then return
    /// input focus to search.
    /// </summary>
    void MenuItem_Click(object sender, RoutedEventArgs e) {
      ISwitchboardApp swApp = null;
      if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1)) {
        swApp = (ISwitchboardApp)Application.Current.MainWindow;
        }
      e.Handled = true;
      this.ldapViewModel.SelectedLDAPSearchIndex = this.LDAPSearchIndex;
      if (this.ldapViewModel.parent != null)  {
        this.ldapViewModel.parent.SearchLDAPIndexChanged();
        }
      
      if (swApp != null)
        swApp.TrySearchSetInputFocus();
      }
    }

  /// <summary>
  /// One item per ILDAPSearchIndex value in Enum.GetValues order, each captioned by the localized
  /// converter. SelectedLDAPSearchIndex depends on this order when it indexes the list.
  /// </summary>
  public class LDAPSearchIndexEntries : ObservableCollection<LDAPSearchIndexEntry> {
    public LDAPSearchIndexEntries(SearchLdapControlViewModel ldapViewModel)
      : base() {
        var colConv = new pelvovo.util.EnumToLocalizedStringConverter();
        foreach (ILDAPSearchIndex searchIndex in Enum.GetValues(typeof(ILDAPSearchIndex))) {
        string display = colConv.Convert(searchIndex, typeof(string), null, CultureInfo.CurrentCulture) as string;
        this.Add(new LDAPSearchIndexEntry(ldapViewModel, searchIndex, display));
        }
      }
    }
  }
