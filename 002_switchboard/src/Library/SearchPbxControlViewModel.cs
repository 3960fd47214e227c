/*
 * Backs the PBX search control: it holds the search input, dial-target preview, results,
 * locations, group list and selected search index. These mix dependency properties with plain
 * fields that raise PropertyChanged. The constructor takes the main window as the switchboard app,
 * creates the child view models and the search-index menu, and then selects full-text search; that
 * order matters because selecting an index reads the menu collection. Changing the preview
 * recomputes whether it may be edited, clearing the input drops the directory cursor, and
 * SetGroupList rebuilds the group list and its visibility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using pelvovo;
using pelvovo.util;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// Viewmodel for SearchPbxControl
    /// </summary>
    public class SearchPbxControlViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Dialnumber or named destination when selected
        /// </summary>
        public string DialTargetPreview
        {
            get { return (string)GetValue(DialTargetPreviewProperty); }
            set
            {
                SetValue(DialTargetPreviewProperty, value);
                // SetValue updates dependency-property bindings, and the explicit event serves
                // listeners that use INotifyPropertyChanged.
                NotifyPropertyChanged("DialTargetPreview");
                // Every change recomputes editability; for example, "1234" makes the preview
                // editable, while "12a" or an empty string does not.
                PreviewAllowEdit = AllowEdit();
            }
        }
        public static readonly DependencyProperty DialTargetPreviewProperty =
            DependencyProperty.Register("DialTargetPreview", typeof(string), typeof(SearchPbxControlViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Search info result display
        /// </summary>
        public string SearchInfo
        {
            get { return _searchInfo; }
            set
            {
                _searchInfo = value;
                NotifyPropertyChanged("SearchInfo");
            }
        }
        private string _searchInfo;

        /// <summary>
        /// used by preview.AllowEdit
        /// </summary>
        public bool PreviewAllowEdit
        {
            // Written by the DialTargetPreview setter, so a value set here directly is replaced at
            // the next preview change.
            get { return _previewAllowEdit; }
            set
            {
                _previewAllowEdit = value;
                NotifyPropertyChanged("PreviewAllowEdit");
            }
        }
        private bool _previewAllowEdit;
        
        /// <summary>
        /// input box in searchbox
        /// </summary>
        public string SearchInput
        {
            get { return (string)GetValue(SearchInputProperty); }
            set
            {
                SetValue(SearchInputProperty, value);
                NotifyPropertyChanged("SearchInput");
                // A null or empty input drops the stored directory cursor, so nothing from the
                // previous search text carries over.
                if (string.IsNullOrEmpty(value))
                {
                    SearchSoapCursor = null;
                }
            }
        }
        public static readonly DependencyProperty SearchInputProperty =
            DependencyProperty.Register("SearchInput", typeof(string), typeof(SearchPbxControlViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// SearchResultPbxEntriesViewModel contains all entries
        /// </summary>
        public SearchResultPbxEntriesViewModel SearchResults
        {
            get { return _searchResults; }
            set 
            {
                _searchResults = value;
                NotifyPropertyChanged("SearchResults");
            }
        }
        private SearchResultPbxEntriesViewModel _searchResults;

        /// <summary>
        /// directory search info
        /// </summary>
        public string SearchSoapCursor
        {
            get { return _searchSoapCursor; }
            set 
            { 
                _searchSoapCursor = value;
                NotifyPropertyChanged("SearchSoapCursor");
            }
        }
        private string _searchSoapCursor;

        public LocationEntriesViewModel Locations
        {
            get { return _locations; }
            set
            {
                _locations = value;
                NotifyPropertyChanged("Locations");
            }
        }
        private LocationEntriesViewModel _locations;

        /// <summary>
        /// The main window as the switchboard app, set only when it is a Window1; while it is null,
        /// tooltips get no shortcut text.
        /// </summary>
        private ISwitchboardApp swApp;
        /// <summary>
        /// The owning control: the group selection setter scrolls its list box, and clicks in the
        /// search-index menu call back into it.
        /// </summary>
        internal SearchPbxControl parent;

        public string ToggleButtonToolTip
        {
            // Appends the shortcut on each read; for example, stored "Toggle" with shortcut "F4"
            // gives "Toggle (F4)", and a null suffix leaves the text unchanged.
            get { return _toggleButtonToolTip + GetShortCutText(Shortcuts.ActionType.ToggleSearchDest); }
            set
            {
                // Stores only the bare text, so the shortcut suffix is never doubled.
                _toggleButtonToolTip = value;
                NotifyPropertyChanged("ToggleButtonToolTip");
            }
        }
        private string _toggleButtonToolTip;

        public string WidthCol1
        {
            get { return (string)GetValue(WidthCol1Property); }
            set
            {
                // Raises no PropertyChanged, so bindings see changes only through the dependency
                // property.
                SetValue(WidthCol1Property, value);
            }
        }
        public static readonly DependencyProperty WidthCol1Property =
            DependencyProperty.Register("WidthCol1", typeof(string), typeof(SearchPbxControlViewModel), new UIPropertyMetadata(null));

        public GroupEntries GroupList
        {
            get { return _groupList; }
            set
            {
                _groupList = value;
                NotifyPropertyChanged("GroupList");
            }
        }
        private GroupEntries _groupList;

        public Visibility GroupListVisibility
        {
            // Starts Collapsed from the constructor and is recomputed at the end of SetGroupList.
            get { return _groupListVisibility; }
            set
            {
                _groupListVisibility = value;
                NotifyPropertyChanged("GroupListVisibility");
            }
        }
        private Visibility _groupListVisibility;

        public object GroupListSelectedItem
        {
            get { return GetValue(GroupListSelectedItemProperty); }
            set
            {
                SetValue(GroupListSelectedItemProperty, value);
                // Each set, including the null written by SetGroupList, also asks the parent's
                // group list box to bring the item into view.
                Util.UIBringListBoxItemIntoView(parent.listBoxGroups, value);
            }
        }
        public static readonly DependencyProperty GroupListSelectedItemProperty =
            DependencyProperty.Register("GroupListSelectedItem", typeof(object), typeof(SearchPbxControlViewModel), new UIPropertyMetadata(null));

        public IPBXSearchIndex SelectedPBXSearchIndex
        {
            get { return _selectedPBXSearchIndex; }
            set
            {
                _selectedPBXSearchIndex = value;
                // Uses the enum value as a position in the menu collection, so PBXSearchIndexes
                // must already hold a PBXSearchIndexEntries in enum order; for example, value 0
                // reads the first entry's header.
                SelectedPBXSearchIndexDisplay = ((PBXSearchIndexEntries)PBXSearchIndexes)[(int)value].ToString();
                NotifyPropertyChanged("SelectedPBXSearchIndex");
            }
        }
        private IPBXSearchIndex _selectedPBXSearchIndex;
        
        public string SelectedPBXSearchIndexDisplay
        {
            get { return _selectedPBXSearchIndexDisplay; }
            set
            {
                _selectedPBXSearchIndexDisplay = value;
                NotifyPropertyChanged("SelectedPBXSearchIndexDisplay");
            }
        }
        private string _selectedPBXSearchIndexDisplay;

        public IEnumerable PBXSearchIndexes
        {
            // Declared as IEnumerable, but the index setter casts it to PBXSearchIndexEntries, so
            // only that type can be assigned here.
            get { return (IEnumerable)GetValue(PBXSearchIndexesProperty); }
            set
            {
                SetValue(PBXSearchIndexesProperty, value);
            }
        }
        public static readonly DependencyProperty PBXSearchIndexesProperty =
            DependencyProperty.Register("PBXSearchIndexes", typeof(IEnumerable), typeof(SearchPbxControlViewModel), new UIPropertyMetadata(null));


        public SearchPbxControlViewModel(SearchPbxControl parent)
        {
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }
            this.parent = parent;
            SearchResults = new SearchResultPbxEntriesViewModel();
            // Locations receives this view model as its owner.
            Locations = new LocationEntriesViewModel(this);
            // The menu collection is built just before the index is selected, because that setter
            // reads the collection by position.
            PBXSearchIndexes = new PBXSearchIndexEntries(this);
            SelectedPBXSearchIndex = IPBXSearchIndex.FullText;
            ToggleButtonToolTip = SwitchboardCommands.ToggleSearch.Text;
            SetDefaultPersistenceInfo();
            GroupListVisibility = Visibility.Collapsed;
        }

        private string GetShortCutText(Shortcuts.ActionType action)
        {
            if (swApp != null)
            {
                string txt = swApp.GetShortCutText(action);
                // A found shortcut becomes " (text)" with a leading space; a null from the app, or
                // a missing app, gives null, which the tooltip getter treats as no suffix.
                return txt != null ? " (" + txt + ")" : null;
            }
            return null;
        }

        #region "public functions"
        /// <summary>
        /// Set the default persisted values
        /// </summary>
        internal void SetDefaultPersistenceInfo()
        {
            WidthCol1 = "195";
        }

        #endregion
        /// <summary>
        /// we use this for databinding, if you want to disable 
        /// use of databinding you can remove the member "PropertyChanged"
        /// and avoid deriving this class from INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private bool AllowEdit()
        {
            // Only ASCII digits count: null or "" gives false, "123" gives true, and "12-3" stops
            // at the '-' and gives false.
            if (DialTargetPreview != null && DialTargetPreview.Length > 0)
            {
                foreach (char c in DialTargetPreview)
                {
                    if (c < '0' || c > '9')
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        internal void SetGroupList(IGroup[] groups)
        {
            // A non-empty array builds a fresh list and clears the selection, while null or empty
            // input drops any existing list.
            if (groups != null && groups.Length > 0)
            {
                GroupList = new GroupEntries(groups);
                GroupListSelectedItem = null;
            }
            else if (GroupList != null)
            {
                // Empties the old collection before letting it go, so any view still holding that
                // instance shows no rows.
                GroupList.Clear();
                GroupList = null;
            }
            // Visible only when a list with at least one entry remains; the else branch, or having
            // no prior list and no groups, gives Collapsed.
            GroupListVisibility = GroupList != null && GroupList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;            
        }
    }
}
