using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The screens beside the main one (help, configuration login, configuration dialog), the menu, the settings
    /// the dialog sets on the window, the soft keys of the operator's groups and the tray.
    /// </summary>
    public partial class Window1
    {
        // the settings that change the PBX session: a new session starts when the dialog changes one of them
        private static readonly string[] sessionSettings = { "url", "standby-url", "account", "password", "user", "hwid", "query_user", "dyn-pbx", "no-master-search", "config-master" };

        private ISwitchboardScreen _currentScreen = ISwitchboardScreen.Main;
        private CommonHelpViewModel helpViewModel = new CommonHelpViewModel();
        private TrayWindowViewModel trayViewModel;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private string[] sessionSettingsBeforeDialog;
        private bool _blfDeactivate;

        #region ISwitchboardApp: configuration

        public ISwitchboardScreen currentScreen { get { return _currentScreen; } }

        public bool traceOn
        {
            get { return Tracer.traceToBuf; }
            // Setting this through the property also updates the trace button, which writing
            // Tracer.traceToBuf directly would not.
            set { Tracer.traceToBuf = value; alarmControl.SetTraceButtonVisibility(); }
        }

        public bool autoFocusOnCall { get; set; }
        public bool blfDeactivate { get { return _blfDeactivate; } set { _blfDeactivate = value; } }

        // the address of the PBX the session runs with; null without a session
        public string IpAddress
        {
            get { return (pbx != null) ? pbx.QueryInfo(IQueryInfo.CurrentRootIPAddress) as string : null; }
        }

        // none where swconfig.xml has none
        public MessageTemplateConfig[] ConfigGetMessageTemplates()
        {
            return pbx.ConfigGetMessageTemplates() ?? new MessageTemplateConfig[0];
        }

        #endregion

        // the settings of swconfig.xml that the window keeps as members (the configuration dialog sets them on OK)
        private void ReadConfigMembers()
        {
            traceOn = ConfigBool("trace");
            autoFocusOnCall = ConfigBool("autofocus-oncall");
            blfDeactivate = ConfigBool("blf-deactivate");
            nrOnlyDial = ConfigBool("nr-only-dial");
            rightWriteCF = ConfigBool("right-write-cf", true);
            rightWritePresence = ConfigBool("right-write-presence", true);
        }

        #region screens

        private void ShowScreen(ISwitchboardScreen screen)
        {
            _currentScreen = screen;
            // Each screen compares against the same value, so exactly one of the four is visible
            // at a time.
            mainGrid.Visibility = (screen == ISwitchboardScreen.Main) ? Visibility.Visible : Visibility.Collapsed;
            configLogin.Visibility = (screen == ISwitchboardScreen.ConfigurationLogin) ? Visibility.Visible : Visibility.Collapsed;
            configDialog.Visibility = (screen == ISwitchboardScreen.Configuration) ? Visibility.Visible : Visibility.Collapsed;
            helpViewModel.VisibilityHelp = (screen == ISwitchboardScreen.Help) ? Visibility.Visible : Visibility.Collapsed;
            // Search focus and reconnecting only resume on the main screen, so the other screens
            // return here.
            if (screen != ISwitchboardScreen.Main) return;
            TrySearchSetInputFocus();
            // reconnecting stops while the configuration screens are shown (SessionReconnect.ReconnectCountDown)
            if (!sessionReconnect.isReconnecting) sessionReconnect.Start();
        }

        private void ToggleHelp()
        {
            // Help always closes to Main, even when it was opened from a configuration screen.
            ShowScreen(_currentScreen == ISwitchboardScreen.Help ? ISwitchboardScreen.Main : ISwitchboardScreen.Help);
        }

        // the configuration is behind the configuration password (pw-config) where one is set
        private void MenuConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot is taken before either configuration screen opens, so the values the
            // dialog writes can be compared with it on OK.
            sessionSettingsBeforeDialog = sessionSettings.Select(name => pbx.ConfigGetValue(name) as string).ToArray();
            // Clears a password typed on an earlier visit so it can't be resubmitted.
            configPassword.Password = null;
            ShowScreen(string.IsNullOrEmpty(pbx.ConfigGetValue("pw-config") as string) ? ISwitchboardScreen.Configuration : ISwitchboardScreen.ConfigurationLogin);
        }

        private void ConfigLoginOk_Click(object sender, RoutedEventArgs e)
        {
            // This screen is only reached when pw-config is non-empty, so an empty entry never
            // matches it.
            if (configPassword.Password == pbx.ConfigGetValue("pw-config") as string)
            {
                // Clears the wrong-input text a failed attempt may have left.
                GuiStatusText(null);
                ShowScreen(ISwitchboardScreen.Configuration);
            }
            else
            {
                GuiStatusText(ResMan.GetString("strTextWrongInput"));
                configPassword.Password = null;
                configPassword.Focus();
            }
        }

        private void ConfigLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            GuiStatusText(null);
            ShowScreen(ISwitchboardScreen.Main);
        }

        // the dialog wrote the configuration and set the members: the screens follow, the session where its settings changed
        private void ConfigDialog_OkButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowScreen(Main) can start sessionReconnect here, so the branch below stops it again
            // before RestartSession.
            ShowScreen(ISwitchboardScreen.Main);
            RaiseNewConfig();
            // The values are compared in the order of sessionSettings, so the snapshot must be
            // taken from the same array. Because of "as string", a non-string value reads as null,
            // and two nulls count as equal.
            if (!sessionSettings.Select(name => pbx.ConfigGetValue(name) as string).SequenceEqual(sessionSettingsBeforeDialog))
            {
                sessionReconnect.Stop();
                RestartSession();
            }
            // the queue's night-switch settings reach the PBX as after login (a new session's login sends them)
            else if (dirtyCfgWQ1) foreach (WaitingQueueControl wq in waitingQueues) wq.Reconfig();
        }

        private void ConfigDialog_CancelButtonClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(ISwitchboardScreen.Main);
        }

        private void MenuSave_Click(object sender, RoutedEventArgs e)
        {
            WriteGuiStates();
            journal.WriteEntriesToFile();
            pbx.ConfigWriteToFile();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            ToggleHelp();
        }

        private void HelpToc_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            TocEntry entry = helpViewModel.SelectedTocItem as TocEntry;
            if (entry != null) helpViewModel.LoadFlowDocument(entry.file);
        }

        private void HelpBack_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(ISwitchboardScreen.Main);
        }

        #endregion

        #region commands: hyperlink, soft keys

        private void HyperLink_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WebClick(e.Parameter as string);
        }

        private void SoftKey_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MySoftKeyViewModel softKey = e.Parameter as MySoftKeyViewModel;
            if (softKey != null) softKey.ToggleState();
        }

        // a soft key for each group of the operator: join and leave it
        private void CreateSoftKeys(IUser user)
        {
            // Clearing first means a null user or a user without groups leaves no keys, and a
            // second call replaces the keys rather than adding to them.
            softKeys.Items.Clear();
            if (user == null || user.groups == null) return;
            foreach (IGroup group in user.groups)
            {
                // a group of the operator's record is one it is a member of (JoinLeaveGroupContext: Leave removes it)
                softKeys.Items.Add(new MySoftKeyJoinGroupViewModel { Group = group.name, State = SoftKeyState.Active });
            }
        }

        #endregion

        #region tray

        private void CreateTray()
        {
            trayViewModel = new TrayWindowViewModel();
            trayIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = ResMan.GetString("strTitleName") };
            trayIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new[] {
                new System.Windows.Forms.MenuItem(ResMan.GetString("strTrayMenuItemShow"), (sender, e) => ShowFromTray()),
                new System.Windows.Forms.MenuItem(ResMan.GetString("strTrayMenuItemExit"), (sender, e) => Close()) });
            trayIcon.DoubleClick += (sender, e) => ShowFromTray();
        }

        private void MinimizeTray_Click(object sender, RoutedEventArgs e)
        {
            // The icon is visible only while the window is hidden, and ShowCallInTray relies on
            // that to tell whether the window is in the tray.
            trayIcon.Visible = true;
            Hide();
        }

        private void ShowFromTray()
        {
            Show();
            // Show() alone leaves a minimized window minimized.
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
            // Hides the icon again, so calls stop going to the balloon.
            trayIcon.Visible = false;
        }

        // a call that rings while the window is in the tray is shown at the tray icon
        internal void ShowCallInTray(CallEntry entry)
        {
            // Nothing is shown before CreateTray has run or while the window is on screen.
            if (trayIcon == null || !trayIcon.Visible) return;
            trayViewModel.Call = entry;
            // The balloon gets a 5000 ms timeout, with the caller and the info on two lines.
            trayIcon.ShowBalloonTip(5000, ResMan.GetString("strTitleName"), entry.From + "\n" + entry.Info, System.Windows.Forms.ToolTipIcon.Info);
        }

        #endregion
    }
}
