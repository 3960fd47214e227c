/*
 * Declares a delegate that passes a new SessionOMeterControl state to its listeners.
 */
using System.Windows.Controls;

using System.Windows;

namespace switchboard
{
  public delegate void SwNotify_NewSessionState(SessionOMeterControl.State state);
}
