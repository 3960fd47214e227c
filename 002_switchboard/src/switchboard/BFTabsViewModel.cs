/*
 * Keeps the busy lamp field's tabs in an ObservableCollection of BFTabEntry, each linked both ways
 * to its BFCanvasControl. AddTab stores the entry on the canvas's tabEntry, so RemoveTab can find
 * the entry from the canvas alone. SortByName reorders the existing collection with Move, keeping
 * the main tab first and the rest by name. SelectedItem and TextAllowEdit are plain bindable
 * values; BFControlViewModel pushes TextAllowEdit down here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace switchboard
{
    /// <summary>
    /// The tabs of the busy lamp field, the main tab first, and the selected one.
    /// </summary>
    public class BFTabsViewModel : INotifyPropertyChanged
    {
        public class BFTabEntry : INotifyPropertyChanged
        {
            private string _tabName;
            private int _numBFEntries;
            private bool _isNewTab;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Copied from the canvas when the tab is added; the internal setter keeps other
            /// assemblies from changing it.
            /// </summary>
            public string Guid { get; internal set; }
            /// <summary>
            /// SortByName reads isMainTab through this field, so every entry in Tabs needs it set.
            /// </summary>
            public BFCanvasControl bfCanvas;

            public string TabName
            {
                get { return _tabName; }
                set { _tabName = value; Notify("TabName"); }
            }

            // the number of entries on the tab (its tooltip)
            public int NumBFEntries
            {
                get { return _numBFEntries; }
                set { _numBFEntries = value; Notify("NumBFEntries"); }
            }

            // a tab just added from the menu, whose name is still the default
            public bool IsNewTab
            {
                get { return _isNewTab; }
                set { _isNewTab = value; Notify("IsNewTab"); }
            }

            private void Notify(string name)
            {
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private object _selectedItem;
        private bool _textAllowEdit = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public BFTabsViewModel(BFTabs parent)
        {
            Tabs = new ObservableCollection<BFTabEntry>();
        }

        public ObservableCollection<BFTabEntry> Tabs { get; private set; }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; Notify("SelectedItem"); }
        }

        // the tab names may be edited
        public bool TextAllowEdit
        {
            get { return _textAllowEdit; }
            set { _textAllowEdit = value; Notify("TextAllowEdit"); }
        }

        public BFTabEntry AddTab(BFCanvasControl bfCanvas)
        {
            BFTabEntry entry = new BFTabEntry { Guid = bfCanvas.Guid, TabName = bfCanvas.canvasName, bfCanvas = bfCanvas };
            // RemoveTab depends on this back link; for a canvas never passed to AddTab, tabEntry
            // is null and Remove leaves Tabs unchanged.
            bfCanvas.tabEntry = entry;
            Tabs.Add(entry);
            return entry;
        }

        public void RemoveTab(BFCanvasControl bfCanvas)
        {
            Tabs.Remove(bfCanvas.tabEntry);
        }

        public void SortByName()
        {
            // OrderBy on !isMainTab sorts false before true, so the main tab leads; the rest
            // follow by name, ignoring case under the current culture, e.g. main, "alpha", "Beta",
            // "gamma".
            BFTabEntry[] sorted = Tabs.OrderBy(t => !t.bfCanvas.isMainTab).ThenBy(t => t.TabName, StringComparer.CurrentCultureIgnoreCase).ToArray();
            for (int i = 0; i < sorted.Length; i++)
            {
                // Moving each sorted entry to index i in turn settles positions 0 to i. After the
                // loop Tabs matches sorted, with Move changes raised instead of a reset.
                Tabs.Move(Tabs.IndexOf(sorted[i]), i);
            }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
