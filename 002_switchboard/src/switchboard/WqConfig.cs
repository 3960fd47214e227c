/*
 * A view model that lets a dialog edit a WqConfig record through bindable properties, mixing
 * dependency properties with INotifyPropertyChanged notifications. SetWqConfig copies a record
 * into the properties and a list of TimeMapEntry rows. GetWqConfig drops invalid rows and writes
 * everything back into that same record object, or into a new one if nothing was loaded.
 * GuiWqQueryNightSwitchResult stores a 0/1/2 code for the volatile state, which
 * GetCurrentBoolStateToolTip turns into a tooltip. The Mode setter switches the admin and user
 * visibility flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;

using pelvovo.pbx;
using pelvovo.util;


namespace switchboard
{
   public class WqConfigViewModel : DependencyObject, INotifyPropertyChanged
   {
      public enum ViewMode { Admin, User}


      /// <summary>
      /// Holds the record passed to SetWqConfig. GetWqConfig mutates and returns this same
      /// instance, so the caller's original object is changed in place.
      /// </summary>
      private WqConfig oldConfig = null;

      public event PropertyChangedEventHandler PropertyChanged;

      TimeMapEntries _timeMapEntries;
      public TimeMapEntries TimeMapEntries {
         get { return _timeMapEntries; }
         set {
            _timeMapEntries = value;
            NotifyPropertyChanged("TimeMapEntries");
         }
      }

      public static readonly DependencyProperty SelectedTimeMapProperty = DependencyProperty.Register("SelectedTimeMap",
         typeof(object), typeof(WqConfigViewModel), new UIPropertyMetadata());


      public static readonly DependencyProperty BoolStatesProperty = DependencyProperty.Register("BoolStates",
         typeof(System.Collections.IEnumerable), typeof(WqConfigViewModel), new UIPropertyMetadata());

      public static readonly DependencyProperty WQNameProperty = DependencyProperty.Register("WQName",
         typeof(string), typeof(WqConfigViewModel), new UIPropertyMetadata());

      public static readonly DependencyProperty IsCheckedShowConnectedCallsProperty = DependencyProperty.Register("IsCheckedShowConnectedCalls",
         typeof(bool), typeof(WqConfigViewModel), new UIPropertyMetadata());

      public static readonly DependencyProperty DiversionProperty = DependencyProperty.Register("Diversion",
         typeof(string), typeof(WqConfigViewModel), new UIPropertyMetadata());

      /// <summary>
      /// Used only when GetWqConfig has to create a record because none was loaded.
      /// </summary>
      string wqIndex;

      /// <summary>
      /// The tooltip texts are read from resources once, when the instance is constructed.
      /// </summary>
      string state0ToolTip = ResMan.GetString("strTipBoolStateUnknown");
      string state1ToolTip = ResMan.GetString("strTipBoolStateOff");
      string state2ToolTip = ResMan.GetString("strTipBoolStateOn");

      internal WQConfigControl parent;

      public WqConfigViewModel()
      {
         this.TimeMapEntries = new TimeMapEntries();
         // BoolStates must be assigned before SelectedBoolState, because that setter indexes into
         // BoolStates.
         BoolStates = new BoolStateEntries(this);
         SelectedBoolState = IBoolState.Auto;
         wqIndex = "wq1";
         Mode = ViewMode.Admin;
         IsCheckedShowConnectedCalls = true;
      }

      internal void SetWqConfig(WqConfig wqConfig)
      {
         oldConfig = wqConfig; //We're keeping a reference to the old record to keep at least the wqName unchanged if we get an update
         // Rows are cleared first so that loading a second record does not append to the first
         // one's rows.
         TimeMapEntries.Clear();
         WQName = wqConfig.wqName;
         IsCheckedShowConnectedCalls = wqConfig.showConnectedCalls;
         Diversion = wqConfig.divNightSwitch;
         SelectedBoolState = wqConfig.boolState;

         if (wqConfig.maps != null && wqConfig.maps.Length > 0) {
            foreach (var timeMap in wqConfig.maps) {
               TimeMapEntries.Add(new TimeMapEntry(timeMap));
            }
         }
         else {
            // A record with null or no maps still yields exactly one row.
            TimeMapEntries.Add(new TimeMapEntry(new TimeMap(null, null, null, null, null)));    //create an empty entry for the blookup combobox
         }
      }

      private ViewMode _mode;

      public void GuiWqQueryNightSwitchResult(WqConfig wqConfig, object context)
      {
         // The code is 0 when the record carries no volatile state, 1 for false and 2 for true.
         if (!wqConfig.volatileBoolStateSpecified) {
            CurrentBoolState = 0;
         }
         else {
            CurrentBoolState = wqConfig.volatileBoolState ? 2 : 1;
         }
      }

      internal string GetCurrentBoolStateToolTip()
      {
         // Any code other than 1 or 2, including the initial 0, falls back to the state-0 tooltip.
         switch (CurrentBoolState) {
            case 1:
               return state1ToolTip;
            case 2:
               return state2ToolTip;
            default:
               return state0ToolTip;
         }
      }

      private void RemoveInvalidTimeMaps()
      {
         // Removal is done in a second loop so the collection is not modified while it is being
         // enumerated.
         var tmpList = new List<TimeMapEntry>();
         foreach (var tm in TimeMapEntries) {
            bool invalid = false;
            var map = tm.GetMap(ref invalid);
            // A row is dropped if GetMap flags it invalid or if its day string is null or empty.
            if (invalid || string.IsNullOrEmpty(map.tmDays)) {
               tmpList.Add(tm);
            }
         }
         foreach (var tm in tmpList) {
            TimeMapEntries.Remove(tm);
         }
         tmpList.Clear();
      }

      internal WqConfig GetWqConfig()
      {
         // Invalid rows are removed before the array is sized. For example, 3 rows with one
         // empty-days row give a maps array of length 2.
         RemoveInvalidTimeMaps();
         if (oldConfig == null) {
            // The placeholder values here are overwritten by the assignments below, except
            // wqIndex.
            oldConfig = new WqConfig(wqIndex, null, null, IBoolState.Auto, null, IsCheckedShowConnectedCalls);
         }
         oldConfig.maps = new TimeMap[TimeMapEntries.Count];
         int index = 0;
         foreach (var t in TimeMapEntries) {
            bool invalid = false;
            // The invalid flag is not checked again, since RemoveInvalidTimeMaps has already
            // removed such rows.
            var map = t.GetMap(ref invalid);
            oldConfig.maps[index++] = map;
         }
         oldConfig.boolState = SelectedBoolState;
         oldConfig.wqName = WQName;
         oldConfig.divNightSwitch = Diversion;
         oldConfig.showConnectedCalls = IsCheckedShowConnectedCalls;
         return oldConfig;
      }

      public object SelfRef { get { return this; } }

      /// <summary>
      /// Only the two visibility properties raise PropertyChanged; Mode itself raises no
      /// notification.
      /// </summary>
      public ViewMode Mode {
         get { return _mode; }
         set {
            _mode = value;
            switch (_mode) {
               case ViewMode.Admin:
                  UserVisibility = Visibility.Collapsed;
                  AdminVisibility = Visibility.Visible;
                  break;
               case ViewMode.User:
                  AdminVisibility = Visibility.Collapsed;
                  UserVisibility = Visibility.Visible;
                  break;
               default:
                  break;
            }
         }
      }

      Visibility _adminVisibility;

      public Visibility AdminVisibility {
         get { return _adminVisibility; }
         set {
            _adminVisibility = value;
            NotifyPropertyChanged("AdminVisibility");
         }
      }

      Visibility _userVisibility;

      public Visibility UserVisibility {
         get { return _userVisibility; }
         set {
            _userVisibility = value;
            NotifyPropertyChanged("UserVisibility");
         }
      }


      public object SelectedTimeMap {
         get { return GetValue(SelectedTimeMapProperty); }
         set { SetValue(SelectedTimeMapProperty, value); }
      }

      IBoolState _selectedBoolState;
      public IBoolState SelectedBoolState {
         get { return _selectedBoolState; }
         set {
            _selectedBoolState = value;
            // The display text comes from the BoolStates entry at the enum's integer value, so
            // BoolStates must be a BoolStateEntries with an entry for every IBoolState value.
            SelectedBoolStateDisplay = ((BoolStateEntries)BoolStates)[(int)value].ToString();
            NotifyPropertyChanged("SelectedBoolState");
         }
      }

      string _selectedBoolStateDisplay;


      public string SelectedBoolStateDisplay {
         get { return _selectedBoolStateDisplay; }
         set {
            _selectedBoolStateDisplay = value;
            NotifyPropertyChanged("SelectedBoolStateDisplay");
         }
      }

      int _currentBoolState;

      public int CurrentBoolState {
         get { return _currentBoolState; }
         set {
            _currentBoolState = value;
            NotifyPropertyChanged("CurrentBoolState");
         }
      }


      public System.Collections.IEnumerable BoolStates {
         get { return (System.Collections.IEnumerable)GetValue(BoolStatesProperty); }
         set { SetValue(BoolStatesProperty, value); }
      }

      public string WQName {
         get { return (string)GetValue(WQNameProperty); }
         // The value is stored in the dependency property and PropertyChanged is also raised.
         // IsCheckedShowConnectedCalls below only stores its value.
         set {
            SetValue(WQNameProperty, value);
            NotifyPropertyChanged("WQName");
         }
      }

      public bool IsCheckedShowConnectedCalls {
         get { return (bool)GetValue(IsCheckedShowConnectedCallsProperty); }
         set {
            SetValue(IsCheckedShowConnectedCallsProperty, value);
         }
      }

      public string Diversion {
         get { return (string)GetValue(DiversionProperty); }
         set {
            SetValue(DiversionProperty, value);
            NotifyPropertyChanged("Diversion");
         }
      }

      protected void NotifyPropertyChanged(String info)
      {
         if (PropertyChanged != null) {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
         }
      }
   }
}
