using System;

namespace switchboard
{
  /// <summary>
  /// The main window as the screens reach it: (ISwitchboardApp)Application.Current.MainWindow.
  /// </summary>
  public interface ISwitchboardApp
  {
    ISwitchboardScreen currentScreen { get; }
    IAppLayout appLayout { get; }

    void GuiLogException(string info, Exception exc);
  }

  public enum IAppLayout
  {
    None
  , Dark
  }
}
