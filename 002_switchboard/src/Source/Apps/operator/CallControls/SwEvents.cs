using System;
using System.Windows;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// What a ringing incoming call does to the main window: a minimized window is restored, and with
    /// autofocus-oncall the window comes to the front with the keyboard focus on the incoming calls.
    /// </summary>
    internal static class SwEvents
    {
        private static bool IsRinging(CallEntry entry)
        {
            return entry != null && entry.CallState == (int)ICallState.ALERT;
        }

        internal static void RaiseMinimizeCallEvent(ISwitchboardApp swApp, object sender, CallEntry entry)
        {
            Window window = swApp as Window;
            if (window != null && IsRinging(entry) && window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
        }

        internal static void RaiseAutoFocusCallEvent(ISwitchboardApp swApp, object sender, CallEntry entry)
        {
            Window window = swApp as Window;
            bool autoFocus;
            if (window == null || !IsRinging(entry) || !bool.TryParse(swApp.pbx.ConfigGetValue("autofocus-oncall") as string, out autoFocus) || !autoFocus) return;

            window.Activate();
            UIElement screen = sender as UIElement;
            if (screen != null) screen.Focus();
        }
    }
}
