/*
 * Builds a menu with one item per IPBXSearchIndex value, each labelled through a localized enum
 * converter. Clicking an item stores its index in the owning view model and tells the parent
 * control that the index changed. It then asks the main window to put focus back on the search
 * input.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    public class PBXSearchIndexEntry : MenuItem
    {
        SearchPbxControlViewModel pbxViewModel;
        public IPBXSearchIndex PBXSearchIndex;

        public PBXSearchIndexEntry(SearchPbxControlViewModel pbxViewModel, IPBXSearchIndex searchIndex, string display)
        {
            this.pbxViewModel = pbxViewModel;
            Header = display;
            this.PBXSearchIndex = searchIndex;
            this.Click += new RoutedEventHandler(MenuItem_Click);
        }

        public override string ToString()
        {
            return this.Header.ToString();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ISwitchboardApp swApp = null;
            // The main window is used only when its exact type is Window1; otherwise swApp stays
            // null.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            // Marks the routed click handled so that handlers further up the menu tree do not
            // react to it as well.
            e.Handled = true;
            // The view model's setter also refreshes the displayed index name.
            pbxViewModel.SelectedPBXSearchIndex = this.PBXSearchIndex;

            if (pbxViewModel.parent != null)
                pbxViewModel.parent.SearchPBXIndexChanged();

            swApp.TrySearchSetInputFocus();
        }
    }

    public class PBXSearchIndexEntries : ObservableCollection<PBXSearchIndexEntry>
    {
        public PBXSearchIndexEntries(SearchPbxControlViewModel pbxViewModel)
        {
            var e2l = new EnumToLocalizedStringConverter();
            // Enum.GetValues returns values in ascending numeric order, so an entry's position
            // equals its value when the values run 0, 1, 2 and so on; the view model indexes this
            // collection by enum value.
            foreach (IPBXSearchIndex v in Enum.GetValues(typeof(IPBXSearchIndex)))
            {
                this.Add(new PBXSearchIndexEntry(pbxViewModel, v, e2l.Convert(v, typeof(string), null, CultureInfo.CurrentCulture) as string));
            }
        }
    }
}
