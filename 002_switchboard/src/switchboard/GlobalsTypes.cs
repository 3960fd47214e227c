/*
 * Adapts PBX data for the switchboard's WPF views. TimeMapEntry wraps a pelvovo.pbx.TimeMap: its
 * constructor copies the day string and hour/minute strings into bindable properties, and GetMap
 * writes normalized values back into the same TimeMap. BoolStateEntries builds one BoolStateEntry
 * menu item per IBoolState value, and a click pushes the chosen value into a WqConfigViewModel.
 * JournalControlViewModel keeps a master list of journal entries and swaps the bound Calls list
 * between a filtered view of that list and the detail list of one entry, restoring the master
 * selection when going back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Globalization;
using System.ComponentModel;
using Microsoft.Win32;

using pelvovo;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    #region ### TimeMapEntry ###
    //***************************************************************************************
    // ### TimeMapEntry ###
    //***************************************************************************************
    public class TimeMapEntry : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency properties registered without a default value start at the type default,
        /// false here, so the constructor only has to switch on the days present in tmDays.
        /// </summary>
        public static readonly DependencyProperty IsCheckedMonProperty = DependencyProperty.Register("IsCheckedMon", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedTueProperty = DependencyProperty.Register("IsCheckedTue", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedWedProperty = DependencyProperty.Register("IsCheckedWed", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedThuProperty = DependencyProperty.Register("IsCheckedThu", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedFriProperty = DependencyProperty.Register("IsCheckedFri", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedSatProperty = DependencyProperty.Register("IsCheckedSat", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty IsCheckedSunProperty = DependencyProperty.Register("IsCheckedSun", typeof(bool), typeof(TimeMapEntry), new UIPropertyMetadata());

        /// <summary>
        /// Hours and minutes are kept as raw strings so the UI can hold any text; they are only
        /// parsed and normalized in GetMap.
        /// </summary>
        public static readonly DependencyProperty Start_hProperty = DependencyProperty.Register("Start_h", typeof(string), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty Start_mProperty = DependencyProperty.Register("Start_m", typeof(string), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty End_hProperty = DependencyProperty.Register("End_h", typeof(string), typeof(TimeMapEntry), new UIPropertyMetadata());
        public static readonly DependencyProperty End_mProperty = DependencyProperty.Register("End_m", typeof(string), typeof(TimeMapEntry), new UIPropertyMetadata());

        /// <summary>
        /// The wrapped TimeMap; GetMap writes into and returns this same object rather than a new
        /// one.
        /// </summary>
        private pelvovo.pbx.TimeMap map;

        #region ### PropertyChanged ###
        // ### PropertyChanged ###
        public event PropertyChangedEventHandler PropertyChanged;

        // ### NotifyPropertyChanged ###
        protected void NotifyPropertyChanged(String info)
        {
            if (null != (PropertyChanged)) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region ### Event properties ###
        // ### Event properties ###
        public bool IsCheckedMon
        {
            get { return (bool)GetValue(IsCheckedMonProperty); }
            set { SetValue(IsCheckedMonProperty, value); }
        }
        public bool IsCheckedTue
        {
            get { return (bool)GetValue(IsCheckedTueProperty); }
            set { SetValue(IsCheckedTueProperty, value); }
        }
        public bool IsCheckedWed
        {
            get { return (bool)GetValue(IsCheckedWedProperty); }
            set { SetValue(IsCheckedWedProperty, value); }
        }
        public bool IsCheckedThu
        {
            get { return (bool)GetValue(IsCheckedThuProperty); }
            set { SetValue(IsCheckedThuProperty, value); }
        }
        public bool IsCheckedFri
        {
            get { return (bool)GetValue(IsCheckedFriProperty); }
            set { SetValue(IsCheckedFriProperty, value); }
        }
        public bool IsCheckedSat
        {
            get { return (bool)GetValue(IsCheckedSatProperty); }
            set { SetValue(IsCheckedSatProperty, value); }
        }
        public bool IsCheckedSun
        {
            get { return (bool)GetValue(IsCheckedSunProperty); }
            set { SetValue(IsCheckedSunProperty, value); }
        }

        /// <summary>
        /// Unlike the day flags, the time setters raise PropertyChanged as well as setting the
        /// dependency property.
        /// </summary>
        public String Start_h
        {
            get { return (string)GetValue(Start_hProperty); }
            set { SetValue(Start_hProperty, value); NotifyPropertyChanged("Start_h"); }
        }
        public String Start_m
        {
            get { return (string)GetValue(Start_mProperty); }
            set { SetValue(Start_mProperty, value); NotifyPropertyChanged("Start_m"); }
        }

        public String End_h
        {
            get { return (string)GetValue(End_hProperty); }
            set { SetValue(End_hProperty, value); NotifyPropertyChanged("End_h"); }
        }
        public String End_m
        {
            get { return (string)GetValue(End_mProperty); }
            set { SetValue(End_mProperty, value); NotifyPropertyChanged("End_m"); }
        }
        #endregion

        // ### TimeMapEntry ###
        public TimeMapEntry(pelvovo.pbx.TimeMap map)
        {
            this.map = map;
            this.Start_h = map.tmStart_h;
            this.Start_m = map.tmStart_m;
            this.End_h = map.tmEnd_h;
            this.End_m = map.tmEnd_m;
            // A null tmDays leaves every day unchecked.
            if (map.tmDays != null)
            {
                // Each digit '0' to '6' checks Monday to Sunday; other characters are ignored and
                // repeats just set the same flag again, so "046" checks Monday, Friday and Sunday.
                foreach (char c in map.tmDays)
                {
                    switch (c)
                    {
                        case '0':
                            IsCheckedMon = true;
                            break;
                        case '1':
                            IsCheckedTue = true;
                            break;
                        case '2':
                            IsCheckedWed = true;
                            break;
                        case '3':
                            IsCheckedThu = true;
                            break;
                        case '4':
                            IsCheckedFri = true;
                            break;
                        case '5':
                            IsCheckedSat = true;
                            break;
                        case '6':
                            IsCheckedSun = true;
                            break;
                    }
                }
            }
        }

        // ### Eval_h ###
        private String Eval_h(String h, ref UInt64 uv)
        {
            // Normalizes an hour string and returns its value in uv. Null or empty input is
            // returned unchanged with uv 0. Text that fails to parse, including negative text,
            // which UInt64.Parse rejects, becomes 0, as do values above 24. Leading zeros are
            // dropped, so "07" gives "7" and "25" gives "0".
            uv = 0;

            if (!String.IsNullOrEmpty(h))
            {
                try
                {
                    uv = UInt64.Parse(h);
                }
                catch
                {
                    uv = 0;
                }
                // The upper bound is inclusive, so "24" is kept as 24.
                if (uv < 0 || uv > 24) uv = 0;
                h = uv.ToString();
            }
            return h;
        }

        // ### Eval_m ###
        private String Eval_m(String m, ref UInt64 uv)
        {
            // Normalizes a minute string to two digits and returns its value in uv. Unlike Eval_h,
            // empty input yields null rather than being passed through. Unparsable text and values
            // above 60 become 0; 60 itself passes, so "60" stays "60".
            uv = 0;

            if (String.IsNullOrEmpty(m))
            {
                return null;
            }
            try
            {
                uv = UInt64.Parse(m);
            }
            catch
            {
                uv = 0;
            }
            if (uv < 0 || uv > 60) uv = 0;
            m = uv.ToString();
            // Padding happens after the range check, so "5" gives "05" and a reset value such as
            // "75" comes out as "00".
            if (uv < 10) m = "0" + m;

            return m;
        }

        // ### GetMap (pelvovo.pbx.TimeMap) ###
        internal pelvovo.pbx.TimeMap GetMap(ref bool nonsense)
        {
            // Writes the dialog state back into the wrapped TimeMap and returns it: days first
            // through UpdateDays, then each time field through Eval_h or Eval_m. nonsense is set
            // to false on entry.
            UInt64 rstart_h = 0;
            UInt64 rstart_m = 0;
            UInt64 rend_h = 0;
            UInt64 rend_m = 0;
            nonsense = false;

            // Because the map is updated in place, any other holder of this TimeMap sees the new
            // values once GetMap runs.
            UpdateDays();
            map.tmStart_h = Eval_h(this.Start_h, ref rstart_h);
            map.tmStart_m = Eval_m(this.Start_m, ref rstart_m);
            map.tmEnd_h = Eval_h(this.End_h, ref rend_h);
            map.tmEnd_m = Eval_m(this.End_m, ref rend_m);

            return map;
        }

        // ### UpdateDays ###
        private void UpdateDays()
        {
            // Rebuilds tmDays as the inverse of the constructor's parsing, always in
            // Monday-to-Sunday order: Monday, Wednesday and Sunday checked give "026".
            String ret = null;

            if (IsCheckedMon)
            {
                ret += "0";
            }
            if (IsCheckedTue)
            {
                ret += "1";
            }
            if (IsCheckedWed)
            {
                ret += "2";
            }
            if (IsCheckedThu)
            {
                ret += "3";
            }
            if (IsCheckedFri)
            {
                ret += "4";
            }
            if (IsCheckedSat)
            {
                ret += "5";
            }
            if (IsCheckedSun)
            {
                ret += "6";
            }
            // With no day checked ret is still null, so tmDays becomes null rather than an empty
            // string; the constructor reads that back as all days unchecked.
            map.tmDays = ret;
        }
    }

    /// <summary>
    /// Observable list of TimeMapEntry items so bound views update on add and remove; it adds no
    /// behavior of its own.
    /// </summary>
    public class TimeMapEntries : ObservableCollection<TimeMapEntry>
    {
        public TimeMapEntries()
        {
        }
    }
    #endregion ### TimeMapEntry ###
    
    // ### BoolStateEntry : MenuItem ###
    public class BoolStateEntry : MenuItem
    {
        /// <summary>
        /// Receives the selected value on click; its parent, when set, is told that the night
        /// switch mode changed.
        /// </summary>
        private WqConfigViewModel wqViewModel;      // Ref to parent

        /// <summary>
        /// The enum value this menu item stands for.
        /// </summary>
        public pelvovo.pbx.IBoolState BoolState;

        // *** Ctor ***
        public BoolStateEntry(WqConfigViewModel wqViewModel, pelvovo.pbx.IBoolState boolState, string display)
        {
            this.wqViewModel = wqViewModel;
            // Header carries the localized display text, and ToString returns that same text.
            this.Header = display;
            BoolState = boolState;

            // Subscribed once here; each entry updates the view model itself when clicked.
            this.Click += new RoutedEventHandler(MenuItem_Click);
        }

        public override String ToString()
        {
            return this.Header.ToString();
        }

        // ### Menuitem_Click ### 
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // swApp is resolved only when the main window is a Window1, the type cast to
            // ISwitchboardApp here.
            ISwitchboardApp swApp = null;

            if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            // Marking the routed Click handled stops it from bubbling further up through parent
            // menu items.
            e.Handled = true;
            // Order matters: the view model holds the new value before the parent's
            // NightSwitchModeChanged runs, so the parent can read it; focus goes back to the
            // search input last.
            wqViewModel.SelectedBoolState = BoolState;
            if (wqViewModel.parent != null) { wqViewModel.parent.NightSwitchModeChanged(); }
            swApp.TrySearchSetInputFocus();
        }   // End of MenuItem_Click
    }

    // ### BoolStateEntries ###
    public class BoolStateEntries : ObservableCollection<BoolStateEntry>
    {
        /// <summary>
        /// Builds one menu entry per IBoolState value, all pointing at the same view model.
        /// </summary>
        public BoolStateEntries(WqConfigViewModel wqViewModel)
        {
            // One converter instance is reused for every value.
            EnumToLocalizedStringConverter myEnumToLocalizedStringConverter = new EnumToLocalizedStringConverter();

            // Iterate through all BoolState values
            foreach (pelvovo.pbx.IBoolState boolState in Enum.GetValues(typeof(pelvovo.pbx.IBoolState)))
            {
                // Enum.GetValues returns the values in ascending order of their underlying values,
                // which fixes the menu order. The converter result is taken with as, so a
                // non-string result gives a null header.
                this.Add(new BoolStateEntry(wqViewModel, boolState, myEnumToLocalizedStringConverter.Convert(boolState, typeof(String), null, CultureInfo.CurrentCulture) as String));
            }
        }
    }   // End of BoolStateEntries

    #region ### JournalControlViewModel ###
    /// <summary>
    /// Calls is the list the view shows; it is either a filtered view of masterCalls or the detail
    /// list of one master entry, and SwitchedToDetails tells which.
    /// </summary>
    public class JournalControlViewModel : DependencyObject, INotifyPropertyChanged
    {
        #region ### ENUMS ###
        /// <summary>
        /// The numeric values, 0 and 1, double as indices into the layout button's context menu in
        /// the ItemStyle setter, so the enum order must match the menu item order.
        /// </summary>
        public enum JournalItemStyle
        {
            NarrowMultiRows,
            WideOneRow
        }
        #endregion

        #region ### new Dependency Properties ###
        /// <summary>
        /// Selection, toggle state and column widths are dependency properties, while the header
        /// texts and the other state use plain fields that raise PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(JournalControlViewModel), new UIPropertyMetadata());
        
        public static readonly DependencyProperty IsCheckedToggleButtonProperty = DependencyProperty.Register("IsCheckedToggleButton", typeof(bool), typeof(JournalControlViewModel), new UIPropertyMetadata());
        public static readonly DependencyProperty Layout1WidthCol1Property = DependencyProperty.Register("Layout1WidthCol1", typeof(string), typeof(JournalControlViewModel), new UIPropertyMetadata());
        public static readonly DependencyProperty Layout1WidthCol2Property = DependencyProperty.Register("Layout1WidthCol2", typeof(string), typeof(JournalControlViewModel), new UIPropertyMetadata());
        public static readonly DependencyProperty Layout1WidthCol3Property = DependencyProperty.Register("Layout1WidthCol3", typeof(string), typeof(JournalControlViewModel), new UIPropertyMetadata());
        public static readonly DependencyProperty Layout1WidthCol4Property = DependencyProperty.Register("Layout1WidthCol4", typeof(string), typeof(JournalControlViewModel), new UIPropertyMetadata());
        public static readonly DependencyProperty Layout1WidthCol5Property = DependencyProperty.Register("Layout1WidthCol5", typeof(string), typeof(JournalControlViewModel), new UIPropertyMetadata());
        #endregion

        #region ### PropertyChanged ###
        // ### PropertyChanged ###
        public event PropertyChangedEventHandler PropertyChanged;

        // ### NotifyPropertyChanged ###
        protected void NotifyPropertyChanged(String info)
        {
            if (null != (PropertyChanged)) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        // ### Member Variables ### 
        private ISwitchboardApp swApp;
        /// <summary>
        /// Backs Calls and may point at masterCalls itself, a filtered list, or a detail list.
        /// </summary>
        private JournalEntries _curCalls;
        /// <summary>
        /// Last filter passed to ShowFilteredMasterEntries, reused when returning from details and
        /// after clearing; it is not assigned before the constructor's first ShowMasterEntries, so
        /// that call passes the field's default.
        /// </summary>
        private JournalEntries.JournalFilter curJournalFilter;
        /// <summary>
        /// Holds every journal entry; the filtered lists are built from it.
        /// </summary>
        internal JournalEntries masterCalls;
        /// <summary>
        /// Master entry whose details are shown; ShowMasterEntries restores it as the selection and
        /// then resets it to null.
        /// </summary>
        private object masterSelectedItem;
        private Visibility _journalBorderVisibility;
        private bool _switchedToDetails;
        private JournalControl journalControl = null;
        /// <summary>
        /// Starts as NarrowMultiRows, index 0 in the layout menu.
        /// </summary>
        private JournalControlViewModel.JournalItemStyle _itemStyle = JournalControlViewModel.JournalItemStyle.NarrowMultiRows;
        private String layout1Col1Header;
        private String layout1Col2Header;
        private String layout1Col3Header;
        private String layout1Col4Header;
        private String layout1Col5Header;

        // ### JournalControlViewModel Ctor ### 
        public JournalControlViewModel(JournalControl journalControl)
        {
            // swApp stays null unless the main window is a Window1.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            this.journalControl = journalControl;
            // Defaults are set first so widths and toggle state exist before the lists are built.
            SetDefaultPersistenceInfo();

            JournalBorderVisibility = Visibility.Collapsed;

            masterCalls = new JournalEntries();
            // The flag lets ClearVisibleCalls tell the master list apart from derived lists, which
            // it may clear outright.
            masterCalls.isMasterCalls = true;

            // Assigned to the field directly, without notification; ShowMasterEntries then
            // replaces it through the Calls setter with a filtered view.
            _curCalls = masterCalls;

            ShowMasterEntries();
        }

        // *** Public Methods ***
        // ### SelfRef ### get/set
        public Object SelfRef
        {
            // Returns the view model itself; assignments are ignored.
            get { return this; }
            set { }
        }

        // ### JournalBorderVisibility ### get/set
        public Visibility JournalBorderVisibility
        {
            get { return _journalBorderVisibility; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _journalBorderVisibility = value; NotifyPropertyChanged("JournalBorderVisibility"); }
        }

        // ### Calls ### get/set
        public JournalEntries Calls
        {
            get { return _curCalls; }
            // Notifies on every set, so swapping lists always refreshes the bound view.
            set { _curCalls = value; NotifyPropertyChanged("Calls"); }
        }

        // ### SelectedItem ### get/set
        public Object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        // ### SwitchedToDetails ### get/set
        public bool SwitchedToDetails
        {
            get { return _switchedToDetails; }
            // Notifies only on an actual change.
            set { if (_switchedToDetails != value) { _switchedToDetails = value; NotifyPropertyChanged("SwitchedToDetails"); } }
        }

        // ### ItemStyle ### get/set
        public JournalControlViewModel.JournalItemStyle ItemStyle
        {
            get { return _itemStyle; }
            set
            {
                // Notification fires only on change, but the menu check marks below are resynced
                // on every set, including a set to the same value.
                if (_itemStyle != value)
                {
                    _itemStyle = value;
                    NotifyPropertyChanged("ItemStyle");
                }
                if (journalControl != null && journalControl.layoutButton != null && journalControl.layoutButton.ContextMenu != null && journalControl.layoutButton.ContextMenu.Items != null)
                {
                    // Every item in the layout context menu must be a MenuItem, as the foreach
                    // casts each one; all are unchecked first so that exactly one ends up checked.
                    foreach (MenuItem mi in journalControl.layoutButton.ContextMenu.Items)
                    {
                        mi.IsChecked = false;
                    }
                    {
                        // Picks the item by the enum's numeric value, so WideOneRow checks the
                        // second item; the menu needs at least that many items.
                        MenuItem mi = journalControl.layoutButton.ContextMenu.Items[(int)_itemStyle] as MenuItem;
                        if (mi != null) mi.IsChecked = true;
                    }
                }
            }
        }
        // ### Event properties ###

        // ToggleButton IsChecked
        public bool IsCheckedToggleButton
        {
            get { return (bool)GetValue(IsCheckedToggleButtonProperty); }
            set { SetValue(IsCheckedToggleButtonProperty, value); }
        }

        /// <summary>
        /// Header setters notify on every set; within this class only SetColumnHeaders writes them.
        /// </summary>
        public String Layout1Col1Header
        {
            get { return layout1Col1Header; }
            set { layout1Col1Header = value; NotifyPropertyChanged("Layout1Col1Header"); }
        }
        public String Layout1Col2Header
        {
            get { return layout1Col2Header; }
            set { layout1Col2Header = value; NotifyPropertyChanged("Layout1Col2Header"); }
        }
        public String Layout1Col3Header
        {
            get { return layout1Col3Header; }
            set { layout1Col3Header = value; NotifyPropertyChanged("Layout1Col3Header"); }
        }
        public String Layout1Col4Header
        {
            get { return layout1Col4Header; }
            set { layout1Col4Header = value; NotifyPropertyChanged("Layout1Col4Header"); }
        }
        public String Layout1Col5Header
        {
            get { return layout1Col5Header; }
            set { layout1Col5Header = value; NotifyPropertyChanged("Layout1Col5Header"); }
        }

        // Width(s) of Col(s)
        public String Layout1WidthCol1
        {
            // Widths are strings and start from the values set in SetDefaultPersistenceInfo.
            get { return (string)GetValue(Layout1WidthCol1Property); }
            set { SetValue(Layout1WidthCol1Property, value); }
        }
        // Width(s) of Col(s)
        public String Layout1WidthCol2
        {
            get { return (string)GetValue(Layout1WidthCol2Property); }
            set { SetValue(Layout1WidthCol2Property, value); }
        }
        // Width(s) of Col(s)
        public String Layout1WidthCol3
        {
            get { return (string)GetValue(Layout1WidthCol3Property); }
            set { SetValue(Layout1WidthCol3Property, value); }
        }
        // Width(s) of Col(s)
        public String Layout1WidthCol4
        {
            get { return (string)GetValue(Layout1WidthCol4Property); }
            set { SetValue(Layout1WidthCol4Property, value); }
        }
        // Width(s) of Col(s)
        public String Layout1WidthCol5
        {
            get { return (string)GetValue(Layout1WidthCol5Property); }
            set { SetValue(Layout1WidthCol5Property, value); }
        }

        #region ### Methods ###

        // ### ShowDetailsForEntry ###
        internal void ShowDetailsForEntry(JournalEntry entry)
        {
            // Get the detail list from a master entry
            JournalEntries detailEntries = entry.GetDetails();
            // Nothing changes if the entry has no detail list. Otherwise the order matters: the
            // master entry is saved for ShowMasterEntries, and the selection is cleared before
            // Calls is swapped so the old selection is not applied to the new list; only then is
            // the first detail selected.
            if (detailEntries != null)
            {
                // save the selected item; we need to restore it when going back
                masterSelectedItem = entry;
                // Clear the selection
                SelectedItem = null;
                // Draw the detail entries
                Calls = detailEntries;
                // Select the first detail entry
                SelectedItem = detailEntries[0];
                // Detail mode is flagged before the control's timer starts and before
                // SetColumnHeaders runs, and SetColumnHeaders leaves the headers untouched while
                // in detail mode.
                SwitchedToDetails = true;
                journalControl.TimerBackToMasterList_Start();
                SetColumnHeaders();
            }
        }

        // ### ShowMasterEntries ###
        internal void ShowMasterEntries()
        {
            // Rebuilds the master view under the last filter and restores the saved master
            // selection; if no details were shown, masterSelectedItem is null and the selection
            // stays cleared.
            if (masterCalls != null)
            {
                // Clear the selection
                SelectedItem = null;
                // Draw the master entries (with all filters applied)
                ShowFilteredMasterEntries(curJournalFilter);
                SelectedItem = masterSelectedItem;
                masterSelectedItem = null;
                // Either list control may be null; each one present scrolls the restored entry
                // into view.
                if (SelectedItem != null)
                {
                    if (journalControl.listBoxCalls != null) journalControl.listBoxCalls.ScrollIntoView(SelectedItem);
                    if (journalControl.listViewCalls != null) journalControl.listViewCalls.ScrollIntoView(SelectedItem);
                }
                SetColumnHeaders();
            }
            // Reset even when masterCalls is null.
            SwitchedToDetails = false;
        }

        // ### ShowFilteredMasterEntries ###
        internal void ShowFilteredMasterEntries(JournalEntries.JournalFilter journalFilter)
        {
            // The filter is remembered so later clears and returns from details reuse it.
            curJournalFilter = journalFilter;
            Calls = masterCalls.GetFilteredEntries(journalFilter);
        }

        // ### ClearVisibleCalls ### 
        internal void ClearVisibleCalls()
        {
            // Clears the master list by the current filter first, then empties the shown list too
            // if it is a derived list, and finally rebuilds Calls from the master list with the
            // same filter. SwitchedToDetails is not changed here.
            masterCalls.ClearByFilter(curJournalFilter);
            // The master list is only cleared through ClearByFilter; Clear() is applied only to a
            // derived list.
            if (Calls.isMasterCalls == false)
            {
                Calls.Clear();
            }
            Calls = masterCalls.GetFilteredEntries(curJournalFilter);
        }

        // ### AddCall ### 
        public void AddCall(JournalEntry entry)
        {
            // Prepends to the master list, then lets the shown list decide through its own filter
            // test whether the entry belongs there.
            masterCalls.PrependCall(entry);
            Calls.TestFilter_PrependOrRemove(entry);
        }

        // ### PrependOrRemove ### 
        public void PrependOrRemove(JournalEntry entry)
        {
            // Only a list flagged isFilteredCalls is updated; any other shown list is left alone.
            if (Calls.isFilteredCalls)
            {
                Calls.TestFilter_PrependOrRemove(entry);
            }
        }

        // ### RemoveCall ### 
        public void RemoveCall(JournalEntry entry)
        {
            // Only the master list is touched; the shown list keeps the entry until it is rebuilt.
            // The Contains check makes removing an absent entry a no-op.
            if (masterCalls.Contains(entry)) masterCalls.Remove(entry);
        }

        #region ### Setup Default Persistencies ### 
        // ### SetDefaultPersistenceInfo ### 
        internal void SetDefaultPersistenceInfo()
        {
            // Layout1
            Layout1WidthCol1 = "50";
            Layout1WidthCol2 = "110";
            Layout1WidthCol3 = "110";
            Layout1WidthCol4 = "110";
            Layout1WidthCol5 = "30";

            // The toggle button starts unchecked.
            IsCheckedToggleButton = false;
        }
        #endregion ### Setup Default Persistencies ### 


        // ### SetColumnHeaders ### 
        private void SetColumnHeaders()
        {
            // Headers are written only in master mode; in detail mode they keep their last values.
            // The texts come from ResMan by resource key, and column five always shows a literal
            // dash.
            if (SwitchedToDetails == false)
            {
                Layout1Col1Header = ResMan.GetString("strColHdrState");        // e.g. "State";
                Layout1Col2Header = ResMan.GetString("strColHdrDate");         // e.g. "Date";
                Layout1Col3Header = ResMan.GetString("strColHdrDialInfo");     // e.g. "Dialing";
                Layout1Col4Header = ResMan.GetString("strColHdrDisplay");      // e.g. "Display";
                Layout1Col5Header = "-";
            }
        }   // End of SetColumnHeaders
        #endregion ### Methods ###

    }   // End of JournalControlViewModel
    #endregion ### JournalControlViewModel ###
}
