/*
 * Models one PBX location for the WPF UI. LocationEntry holds the location's address, error,
 * tooltip and SOAP exclusion state, and raises PropertyChanged for bindings. It owns a
 * LocationMenuEntries list with one LocationMenuEntry per ILocationMenu value. The constructor
 * builds that menu first, then Update derives the tooltip and the menu check state; later Update
 * calls refresh the same entry in place. Clicking the BarPbx item asks the main window's pbx to
 * flip SOAP exclusion for this location, and SetDropDownItems hands the menu list to a split
 * button once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace switchboard {
  public class LocationEntry : DependencyObject, INotifyPropertyChanged {

    private string _location;
    private string _url;
    private string _error;
    private string _tip;
    private bool _soapExclude;
    private bool _isRoot;
    private bool _isDisconnected;

    /// <summary>
    /// Split button that shows this entry's menu; set once by SetDropDownItems and then kept for
    /// the entry's lifetime.
    /// </summary>
    MySplitButton splitButton;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Dependency property holding the menu list, so bindings to LocMenuItems see the list the
    /// constructor assigns.
    /// </summary>
    public static readonly DependencyProperty LocMenuItemsProperty =
     DependencyProperty.Register("LocMenuItems",
      typeof(IEnumerable), typeof(LocationEntry),
      new UIPropertyMetadata());

    public LocationEntry(string _location, string _url, string _error, bool _soapExclude, bool _isRoot)
      {
      // The menu must exist before SetMenuItemIsEnabled and Update run, because both of them walk
      // or index LocMenuItems.
      LocMenuItems = new LocationMenuEntries(this);
      this._location = _location;
      this._error = _error;
      this._url = _url;
      this._error = _error;
      this._soapExclude = _soapExclude;
      this._isRoot = _isRoot;

      // Root entries get the BarPbx item disabled, so SOAP exclusion cannot be toggled for them
      // from this menu.
      if (this._isRoot)
        {
        this.SetMenuItemIsEnabled(ILocationMenu.BarPbx, false);
        }
      this.Update(_url, _location, _error, _soapExclude);

      }

    /// <summary>
    /// Error and Url are reassigned, and so raise PropertyChanged, only when a non-null value
    /// differs from the stored one; a null value keeps the old one. SoapExclude, the menu check
    /// mark and the tooltip are refreshed on every call, and a disconnected entry is marked
    /// connected again.
    /// </summary>
    internal void Update(string url, string location, string error, bool soapExclude) {
        if (error != null && !error.Equals(_error)) {
            Error = error;
        }

        if (url != null && !url.Equals(_url)) {
            Url = url;
        }

        SoapExclude = soapExclude;
        // Set checkbox of bar menu item
        var locMenu = this.LocMenuItems as LocationMenuEntries;
        locMenu.SetIsChecked(0, this.SoapExclude);

        // The tooltip is built from the stored fields. For example, location PBX1 and url host1
        // give "PBX:\tPBX1\r\nip:\thost1", and a third line "SOAP:\tOff" is added when the
        // location is excluded.
        string ttip = string.Format("PBX:\t{0}\r\nip:\t{1}", _location, _url);
        if (_soapExclude)
          ttip += "\r\nSOAP:\tOff";
        Tip = ttip;

        // The guard makes PropertyChanged for IsDisconnected fire only on an actual change.
        if (IsDisconnected) {
            IsDisconnected = false;
        }
    }

    /// <summary>
    /// This is needed to get the menu items accept changes. 
    /// </summary>
        public object SelfRef
      {
      get { return this; }
      set { }
      }



    public string Location {
        get {
            return this._location;            
        }

        set {
            this._location = value;
            this.NotifyPropertyChanged("Location");
        }
    }

    public string Url {
        get {
            return this._url;
        }

        set {
            this._url = value;
            this.NotifyPropertyChanged("Url");
        }
    }

    public string Error {
        get {
            return this._error;
        }

        set {
            this._error = value;
            this.NotifyPropertyChanged("Error");
        }
    }

    public string Tip {
      get {
        return this._tip;
        }

      set {
        this._tip = value;
        this.NotifyPropertyChanged("Tip");
        }
      }

    public bool SoapExclude {
      get {
        return this._soapExclude;
        }

      set {
        this._soapExclude = value; //  No menu set, this is for initialisation
        this.NotifyPropertyChanged("SoapExclude");
        }
      }

    public bool IsRoot {
      get {
        return this._isRoot;
        }

      set {
        this._isRoot = value;
        this.NotifyPropertyChanged("IsRoot");
        }
      }

    public bool IsDisconnected {
      get {
        return this._isDisconnected;
        }

      set {
        this._isDisconnected = value;
        this.NotifyPropertyChanged("IsDisconnected");
        }
      }



    // Location Menu

    public IEnumerable LocMenuItems {
      get {
        return (IEnumerable)GetValue(LocMenuItemsProperty);
        }
      set {
        SetValue(LocMenuItemsProperty, value);
        }
      }


    public override string ToString() {
      return this._location;
      }


    /// <summary>
    /// Only the first split button is accepted; later calls return without touching the drop-down.
    /// </summary>
    internal void SetDropDownItems(MySplitButton splitButton) {
      if (this.splitButton != null)
        return;
      this.splitButton = splitButton;
      this.splitButton.SetDropDownItems(this.LocMenuItems);
      }

    /// <summary>
    /// Enables or disables the first menu entry whose LocationMenu matches. Null entries are
    /// skipped, and at most one entry is changed.
    /// </summary>
    internal void SetMenuItemIsEnabled(ILocationMenu locationMenu, bool IsEnabled) {
      foreach (LocationMenuEntry entry in this.LocMenuItems) {
        if (entry == null) continue;
        if (entry.LocationMenu == locationMenu) {
          entry.IsEnabled = IsEnabled;
          break;
          }
        }
      }



    protected void NotifyPropertyChanged(String info) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }


    }


  public class LocationEntries : ObservableCollection<LocationEntry>
    {
    public LocationEntries()
      : base()
      {
      }

    }


  /// <summary>
  /// Menu item tied to one LocationEntry and one ILocationMenu action. It starts checked when the
  /// location is already SOAP-excluded.
  /// </summary>
  public class LocationMenuEntry : MenuItem {
    LocationEntry locViewModel;
    public ILocationMenu LocationMenu;

    public LocationMenuEntry(LocationEntry locViewModel, ILocationMenu searchIndex, string display) {
      if (locViewModel.SoapExclude)
        this.IsChecked = true;

      this.locViewModel = locViewModel;
      this.Header = display;
      this.LocationMenu = searchIndex;

      this.Click += MenuItem_Click;
      }

    public override string ToString() {
      return this.Header.ToString();
      }


    /// <summary>
    /// The app is looked up only when the main window is exactly of type Window1; GetType equality
    /// means subclasses do not match. Setting Handled stops the routed click from bubbling further.
    /// </summary>
    void MenuItem_Click(object sender, RoutedEventArgs e) {

      ISwitchboardApp swApp = null;
      if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1)) {
        swApp = (ISwitchboardApp)Application.Current.MainWindow;
        }
      e.Handled = true;

      
      switch (this.LocationMenu) {
        case ILocationMenu.BarPbx:
          if (swApp != null && swApp.pbx != null) {
            // Requests the opposite of the current exclusion, so SoapExclude false sends true.
            // This handler does not change SoapExclude itself; the entry and its check mark change
            // only through a later Update or the setter.
            bool onoff = !locViewModel.SoapExclude;
            swApp.pbx.ConfigNoSoapList(locViewModel.Location, onoff);
            }
          break;

     
        default:
          break;
        }
      // Focus returns to the search input after any menu click, whatever the action.
      if (swApp != null)
        swApp.TrySearchSetInputFocus();
      }
    }



  /// <summary>
  /// Builds one entry per ILocationMenu value in Enum.GetValues order, which sorts by underlying
  /// value. The converter supplies a localized caption, and BarPbx takes its caption from a
  /// resource string instead.
  /// </summary>
  public class LocationMenuEntries : ObservableCollection<LocationMenuEntry>
    {
    public LocationMenuEntries(LocationEntry locViewModel)
      {
      var colConv = new pelvovo.util.EnumToLocalizedStringConverter();
      foreach (ILocationMenu searchIndex in Enum.GetValues(typeof(ILocationMenu)))
        {
        string display = colConv.Convert(searchIndex, typeof(string), null, CultureInfo.CurrentCulture) as string;
        switch (searchIndex)
          {
          case ILocationMenu.BarPbx:
            display = pelvovo.util.ResMan.GetString("strMenuItemBarPBX");
            break;

          default:
            break;
          }


        this.Add(new LocationMenuEntry(locViewModel, searchIndex, display));
        }
      }

    /// <summary>
    /// The index is a position in that enum order. A null slot is skipped, and an index outside the
    /// list throws.
    /// </summary>
    internal void SetIsChecked(int index, bool isChecked) {
      var menu = this.Items[index] as MenuItem;
      if (menu != null)
        menu.IsChecked = isChecked;
      }
    }

  }
