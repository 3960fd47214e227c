using System;
using System.Windows;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// What a ringing incoming call does to the main window: with the window in the tray the call is shown at the
    /// tray icon; with autofocus-oncall the window comes to the front with the keyboard focus on the incoming calls.
    /// </summary>
    internal static class SwEvents
    {
        private static bool IsRinging(CallEntry entry)
        {
            // Only the ALERT state counts as ringing.
            return entry != null && entry.CallState == (int)ICallState.ALERT;
        }

        internal static void RaiseMinimizeCallEvent(ISwitchboardApp swApp, object sender, CallEntry entry)
        {
            Window1 window = swApp as Window1;
            // Only a Window1 can show the call in the tray; other apps are ignored.
            if (window != null && IsRinging(entry)) window.ShowCallInTray(entry);
        }

        internal static void RaiseAutoFocusCallEvent(ISwitchboardApp swApp, object sender, CallEntry entry)
        {
            Window window = swApp as Window;
            if (window == null || !IsRinging(entry) || !swApp.autoFocusOnCall) return;

            // The window is restored first so that activating it brings it into view.
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
            // Focus moves only when the sender is a UIElement.
            UIElement screen = sender as UIElement;
            if (screen != null) screen.Focus();
        }
    }
}
