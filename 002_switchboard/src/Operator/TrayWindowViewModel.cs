/*
 * Bindable model for the tray window. It holds the current CallEntry and raises PropertyChanged
 * when Call is replaced. When the main window is exactly Window1, it captures that window as the
 * app interface; otherwise swApp stays null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace switchboard
  {
  class TrayWindowViewModel : DependencyObject, INotifyPropertyChanged
    {
    internal ISwitchboardApp swApp;

    public event PropertyChangedEventHandler PropertyChanged;

    public CallEntry _call;

    public CallEntry Call
{
  get { return this._call; }
  set { 
    this._call = value;
    this.NotifyPropertyChanged("Call");
}
}

   public TrayWindowViewModel()
     {
     if (Application.Current.MainWindow != null &&   Application.Current.MainWindow.GetType() == typeof(Window1))
       {
       this.swApp = (ISwitchboardApp)Application.Current.MainWindow;
       }
     }


    protected void NotifyPropertyChanged(String info)
      {
      if (PropertyChanged != null)
        {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
      }
    }
  }
