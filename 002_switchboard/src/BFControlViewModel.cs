using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The busy lamp field's frame: the tooltip of its erase button, whether texts may be edited, its options menu.
    /// </summary>
    public class BFControlViewModel : INotifyPropertyChanged
    {
        private readonly BFControl parent;
        private string _eraseButtonToolTip;
        private bool _textAllowEdit = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public BFControlViewModel(BFControl parent)
        {
            this.parent = parent;
        }

        public string EraseButtonToolTip
        {
            get { return _eraseButtonToolTip; }
            set { _eraseButtonToolTip = value; NotifyPropertyChanged("EraseButtonToolTip"); }
        }

        // labels, shortcuts and tab names may be edited: the labels bind it, the shortcuts and the tab names get it (BFTabs)
        public bool TextAllowEdit
        {
            get { return _textAllowEdit; }
            set
            {
                _textAllowEdit = value;
                NotifyPropertyChanged("TextAllowEdit");
                if (parent.bfTabs == null) return;
                parent.bfTabs.viewModel.TextAllowEdit = value;
                parent.bfTabs.ToggleTextLockableEntries();
            }
        }

        // the options menu: whether accepting a call brings the search back in place of the busy lamp field
        internal void SetBLFOptionsMenuDropDownItems(MySplitButton button)
        {
            MenuItem item = new MenuItem { IsCheckable = true, IsChecked = parent.parent.OnAcceptSwitchToSearchScreen };
            item.Header = new EnumToLocalizedStringConverter().Convert(IBLFOptionMenu.OnAcceptSwitchToSearchScreen, typeof(string), null, CultureInfo.CurrentCulture);
            item.ToolTip = ResMan.GetString("strTipOnAcceptSwitchToSearchScreen");
            item.Click += (sender, e) => parent.parent.OnAcceptSwitchToSearchScreen = item.IsChecked;
            button.SetDropDownItems(new List<MenuItem> { item });
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
