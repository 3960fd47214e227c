/*
 * Bindable state of one shortcut in the busy lamp field: its name, the number it dials, the layout
 * template index, and whether its texts may be edited. Each setter stores the value and raises
 * PropertyChanged with the property's name. Editing starts out allowed.
 */
using System.ComponentModel;

namespace switchboard
{
    /// <summary>
    /// A shortcut of the busy lamp field: a name and the number it calls.
    /// </summary>
    public class BFShortcutControlViewModel : INotifyPropertyChanged
    {
        private string _name;
        private string _dest;
        /// <summary>
        /// Chooses the entry template of the layout, as BFEntryControlViewModel.LayoutSelector
        /// does; it starts at 0.
        /// </summary>
        private int _layoutSelector;
        private bool _textAllowEdit = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public BFShortcutControlViewModel(BFShortcutControl parent)
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; Notify("Name"); }
        }

        public string Dest
        {
            get { return _dest; }
            set { _dest = value; Notify("Dest"); }
        }

        public int LayoutSelector
        {
            get { return _layoutSelector; }
            set { _layoutSelector = value; Notify("LayoutSelector"); }
        }

        public bool TextAllowEdit
        {
            get { return _textAllowEdit; }
            set { _textAllowEdit = value; Notify("TextAllowEdit"); }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
