using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace switchboard
{
    /// <summary>
    /// The results of the PBX search, with the history of the pages of the name indexes: paging down
    /// searches on from the last entry, paging up searches again from the first entry of the page before.
    /// </summary>
    public class SearchResultPbxEntries : ObservableCollection<SearchResultPbxEntry>
    {
        private readonly Stack<string> pages = new Stack<string>();

        // the key the name indexes search by
        internal static string SearchKey(SearchResultPbxEntry entry, IPBXSearchIndex index)
        {
            return (index == IPBXSearchIndex.Name) ? entry.H323 : entry.Name;
        }

        public void AddEntry(SearchResultPbxEntry entry)
        {
            Add(entry);
        }

        public void ClearEntries()
        {
            Clear();
        }

        public void ClearHistory()
        {
            pages.Clear();
        }

        // there is a page before this one
        public bool HasPage()
        {
            return pages.Count > 0;
        }

        public bool CanPageDown(ref string searchFrom, IPBXSearchIndex index)
        {
            if (Count == 0 || !this[Count - 1].HasMoreButton) return false;

            pages.Push(SearchKey(this[0], index));
            searchFrom = SearchKey(this[Count - 1], index);
            return true;
        }

        public bool CanPageUp(ref string searchFrom)
        {
            if (pages.Count == 0) return false;

            searchFrom = pages.Pop();
            return true;
        }
    }

    public class SearchResultPbxEntriesViewModel : INotifyPropertyChanged
    {
        private object _selectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public SearchResultPbxEntriesViewModel()
        {
            Entries = new SearchResultPbxEntries();
        }

        public SearchResultPbxEntries Entries { get; private set; }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
            }
        }

        public SearchResultPbxEntry GetLastEntry()
        {
            return (Entries.Count > 0) ? Entries[Entries.Count - 1] : null;
        }
    }
}
