using System.Windows;
using System.Windows.Interop;

namespace switchboard
{
// diese Hilfsklasse stellt Verbindungen und Methoden zur Verfügung, die eine Verbindung zwischen WPF und Winforms herstellt
  static class WPFInterop
    {
    // diese Methode ermittelt den Bildschirm, auf dem sich ein Fenster befindet
    public static System.Windows.Forms.Screen GetScreen(Window window)
      {
      // The window handle is zero until the native window exists, so call this only after the
      // window has been created.
      return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
      }
    }
  }
