using System.ComponentModel;

namespace switchboard
{
    /// <summary>
    /// The PBX locations of the PBX search (GuiUpdateLocationProxy), one of which may be selected to search in.
    /// </summary>
    public class LocationEntriesViewModel : INotifyPropertyChanged
    {
        private object _selectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public LocationEntriesViewModel(SearchPbxControlViewModel parent)
        {
            Entries = new LocationEntries();
        }

        public LocationEntries Entries { get; private set; }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
            }
        }

        public void Clear()
        {
            SelectedItem = null;
            Entries.Clear();
        }
    }
}
