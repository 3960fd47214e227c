/*
 * Runs the main window around one PBX session at a time: Window1_Loaded creates the wrapper, reads
 * the configuration, builds the screens and starts the session last. The session then moves
 * through callbacks: StartSession calls PbxSetupAsync, GuiPbxSetupCompleted initializes the
 * operator with the window as context, and GuiPbxUserInitializeCompleted starts polling, the queue
 * users, soft keys, version and license. A failure at any step, or a SessionLost notice, goes
 * through SessionLost to SessionReconnect. The field sessionWasConnected decides whether
 * reconnecting starts over or goes on. GUI states are read at load and written on save and on
 * closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The main window: starts and keeps the PBX session (PbxWrapperCreator), shows its state in the
    /// session meter and the status line (AlarmControl), and keeps the GUI states of the screens.
    /// </summary>
    public partial class Window1 : Window, ISwitchboardApp, IPbxGui
    {
        /// <summary>
        /// Read from and written to the application data folder.
        /// </summary>
        private const string guiStatesFile = "swguistates.xml";

        private MainWindowViewModel viewModel;
        private SessionReconnect sessionReconnect;
        private Shortcuts shortcuts;
        private IPbxWrapper _pbx;
        private ISwAppUser _mainUser;
        private IUser mainUserRecord;
        /// <summary>
        /// Stops PbxBeginPoll from being called twice in one session; StartSession clears it.
        /// </summary>
        private bool isPolling;
        /// <summary>
        /// Set only once the operator has initialized, so SessionLost can tell a dropped session
        /// from a failed attempt.
        /// </summary>
        private bool sessionWasConnected;
        private WindowStyle windowStyleBeforeFullScreen;
        private WindowState windowStateBeforeFullScreen;

        internal bool demoExpired;

        public event SwAppClosing SwAppClosing;

        public Window1()
        {
            InitializeComponent();

            // start-up problems (App) are logged now that the tracer runs
            Tracer.Clear();

            shortcuts = new Shortcuts();
            shortcuts.SetDefaults();

            viewModel = new MainWindowViewModel();
            DataContext = viewModel;
            sessionReconnect = new SessionReconnect(this);

            fullScreenButton.ToolTip = ResMan.GetString("strTipButtonFullScreen");
            fullScreenEndButton.ToolTip = ResMan.GetString("strTipButtonFullScreenEnd");
            encryptionKey.ToolTip = ResMan.GetString("strTipEncryptionIsActive");
            minimizeTrayButton.ToolTip = ResMan.GetString("strTipButtonMinimizeTray");
            menuFile.Header = ResMan.GetString("strMenuHdrFile");
            menuConfiguration.Header = ResMan.GetString("strMenuHdrConfiguration");
            menuSave.Header = ResMan.GetString("strMenuHdrSave");
            menuHelp.Header = ResMan.GetString("strMenuHdrWikiHelp");
            menuExit.Header = ResMan.GetString("strMenuHdrExit");
            configLoginHeader.Text = ResMan.GetString("strHeaderConfigPassword");
            helpControl.DataContext = helpViewModel;
        }

        #region ISwitchboardApp

        /// <summary>
        /// Null until Window1_Loaded creates the wrapper, so nothing that reads the configuration
        /// may run before then.
        /// </summary>
        public IPbxWrapper pbx { get { return _pbx; } }
        public ISwAppUser mainUser { get { return _mainUser; } }
        public IAppLayout appLayout { get { return IAppLayout.None; } }

        public void GuiStatusText(string text)
        {
            alarmControl.StatusInfo(text);
        }

        #endregion

        #region session

        private void StartSession()
        {
            // Clears the operator and the poll state so that the new session's callbacks start
            // from scratch.
            sessionOMeter.SessionState = SessionOMeterControl.State.Connecting;
            isPolling = false;
            sessionWasConnected = false;
            _mainUser = null;
            mainUserRecord = null;

            string url = pbx.ConfigGetValue("url") as string;
            // The key icon is shown only when the URL starts with "https:", in any letter case.
            viewModel.EncryptionKeyVisibility = (url != null && url.StartsWith("https:", StringComparison.OrdinalIgnoreCase)) ? Visibility.Visible : Visibility.Collapsed;
            viewModel.Title = ResMan.GetString("strTitleName") + " - " + (pbx.ConfigGetValue("user") as string);

            // The result comes back through GuiPbxSetupCompleted.
            pbx.PbxSetupAsync(ResMan.GetString("strTitleName"), FlagsUpdateOptions.SideProxyUserDBUpdate);
        }

        /// <summary>
        /// Ends the PBX session and sets it up anew (SessionReconnect, command RestartSession).
        /// </summary>
        internal void RestartSession()
        {
            // The counter goes up before the shutdown, so every restart is counted, whether or not
            // it succeeds.
            sessionReconnect.countRestartSession++;
            pbx.PbxShutdown();
            StopCallScreens();
            StartSession();
        }

        private void SessionLost()
        {
            sessionOMeter.SessionState = SessionOMeterControl.State.Disconnected;
            // a lost session is reconnected anew, a failed reconnect is repeated up to its limit
            if (sessionWasConnected) sessionReconnect.Start();
            else sessionReconnect.Continue();
        }

        #endregion

        #region window

        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            // The wrapper must exist before anything below, because each step reads the
            // configuration through pbx, including ReadConfigMembers via ConfigBool.
            _pbx = new PbxWrapperCreator().create(this);
            pbx.ConfigReadFromFile();
            ReadConfigMembers();
            CreateCallScreens();
            CreateTray();
            // The call screens and tray must exist here, because ReadGuiStates hands the saved
            // states to the screens.
            ReadGuiStates();
            // before the session: the query user's first poll reports every user to the lamps
            CreateBusyFields();
            RaiseNewConfig();
            alarmControl.startUpErrorsConsidered = true;
            // the same timer as the saved full screen (ReadPersistenceInfo): full screen is entered once
            if (ConfigBool("full-screen-startup")) viewModel.FullscrTimerStart();

            // The session starts last, once every screen that receives its callbacks has been
            // built.
            StartSession();
        }

        private void Window1_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // States and the journal are saved before shutdown. An exception skips the
                // remaining steps, is logged, and the window still closes because Cancel is never
                // set.
                WriteGuiStates();
                journal.WriteEntriesToFile();
                if (trayIcon != null) trayIcon.Dispose();
                // Subscribers added through Add_SwAppClosing run while the session is still up.
                if (SwAppClosing != null) SwAppClosing();
                sessionReconnect.Stop();
                if (pbx != null) pbx.PbxShutdown();
            }
            catch (Exception exc)
            {
                Tracer.LogException(exc, "Window1 closing");
            }
        }

        internal void ToggleFullScreen()
        {
            // The visibility of the end button works as the full-screen flag; no separate field is
            // kept.
            if (viewModel.ButtonFullScreenEndVisibility == Visibility.Visible)
            {
                WindowStyle = windowStyleBeforeFullScreen;
                WindowState = windowStateBeforeFullScreen;
                viewModel.ButtonFullScreenEndVisibility = Visibility.Collapsed;
            }
            else
            {
                // Saved so that leaving full screen restores the exact earlier style and state.
                windowStyleBeforeFullScreen = WindowStyle;
                windowStateBeforeFullScreen = WindowState;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                viewModel.ButtonFullScreenEndVisibility = Visibility.Visible;
            }
        }

        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons check the flag, so a repeated click never toggles back.
            if (viewModel.ButtonFullScreenEndVisibility != Visibility.Visible) ToggleFullScreen();
        }

        private void FullScreenEnd_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ButtonFullScreenEndVisibility == Visibility.Visible) ToggleFullScreen();
        }

        private bool ConfigBool(string name, bool defaultValue = false)
        {
            bool value;
            // Only "true" or "false", in any case, are parsed. A missing value, null, or text such
            // as "yes" gives defaultValue.
            return bool.TryParse(pbx.ConfigGetValue(name) as string, out value) ? value : defaultValue;
        }

        #endregion

        #region GUI states

        /// <summary>
        /// The GUI states are kept in a file of their own: the PBX wrapper rewrites swconfig.xml with its config only.
        /// </summary>
        private void ReadGuiStates()
        {
            XmlDocument doc = UtilFileIO.ReadFromApplicationData(guiStatesFile);
            // Defaults are set first, so settings missing from the file, or a missing file, keep
            // their default values.
            viewModel.SetDefaultPersistenceInfo();
            viewModel.ReadPersistenceInfo(doc);
            ReadScreensGuiStates(doc);
        }

        private void WriteGuiStates()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            // A new document with the root switchboard/guistates is built on each save, so the
            // file holds only what the writers add now.
            XmlNode guistates = doc.AppendChild(doc.CreateElement("switchboard")).AppendChild(doc.CreateElement("guistates"));

            viewModel.WritePersistenceInfo(doc, guistates);
            WriteScreensGuiStates(doc, guistates);
            UtilFileIO.WriteToApplicationData(guiStatesFile, doc);
        }

        #endregion

        #region commands

        private void ConfirmAlarms_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Tracer.ConfirmExceptionsToShell(ResMan.GetString("strButtonConfirmAlarms"));
            alarmControl.ClearStatusError();
        }

        private void ConfirmWarnings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Tracer.ConfirmWarningsToShell(ResMan.GetString("strButtonConfirmWarnings"));
            alarmControl.ClearStatusWarning();
        }

        private void ConfirmTrace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The support context is written before the trace is handed on, so it ends up in that
            // trace.
            WriteSupportContext();
            Tracer.ConfirmTraceToShell(ResMan.GetString("strButtonConfirmTrace"));
        }

        private void RestartSession_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Stopping the reconnect first keeps a running countdown from starting a second
            // session on top of this restart.
            sessionReconnect.Stop();
            RestartSession();
        }

        private void ResetWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Full screen is left first, so the style and state saved before it are restored
            // before the defaults are applied.
            if (viewModel.ButtonFullScreenEndVisibility == Visibility.Visible) ToggleFullScreen();
            viewModel.SetDefaultPersistenceInfo();
            ResetScreensGuiStates();
        }

        #endregion

        #region IPbxGui: session

        public void GuiPbxSetupCompleted(bool b, string info)
        {
            if (!b)
            {
                GuiLogWarning(info, null);
                SessionLost();
                return;
            }
            // The window itself is the context, which is how GuiPbxUserInitializeCompleted tells
            // the operator apart from queue users.
            pbx.PbxUserInitializeAsync(this, true, pbx.ConfigGetValue("user") as string, true, pbx.ConfigGetValue("hwid") as string);
        }

        public void GuiPbxUserInitializeCompleted(int i, object context)
        {
            SwAppUserInitializeContext userContext = context as SwAppUserInitializeContext;
            // Queue users are handed to their queue control; because the context is not this
            // window, the method then returns.
            if (userContext != null && userContext.wq != null) userContext.wq.SwitchboardUserInitializeCompleted(i, userContext);
            if (context != this) return;
            // A handle of zero or less means the operator could not be initialized.
            if (i <= 0)
            {
                GuiLogWarning("User=" + pbx.ConfigGetValue("user"), null);
                SessionLost();
                return;
            }

            sessionWasConnected = true;
            IUser user = pbx.get_user_by_handle(i);
            string name = pbx.ConfigGetValue("user") as string;
            // Without a user record, the configured name stands in as both h323 and cn;
            // MainUserUpdate fills in the numbers when the full record arrives.
            _mainUser = (user != null) ? new SwUser(i, user.e164, user.h323) { cn = user.name, node = user.node } : new SwUser(i, null, name) { cn = name };
            if (!isPolling)
            {
                isPolling = true;
                pbx.PbxBeginPoll();
            }
            InitializeWaitingQueueUsers();
            CreateSoftKeys(user);
            pbx.PbxVersionAsync();
            // An unset license is sent as an empty string.
            pbx.PbxLicenseAsync((pbx.ConfigGetValue("license") as string) ?? "");

            sessionReconnect.Stop();
            sessionReconnect.countConnectedSession++;
            // A standby state that was already reported is kept rather than overwritten with
            // Connected.
            if (sessionOMeter.SessionState != SessionOMeterControl.State.ConnectedStandby)
                sessionOMeter.SessionState = SessionOMeterControl.State.Connected;
            alarmControl.StatusClear();
        }

        // the operator's full record comes as any user's (UserInitialize knows its name only): numbers, node and, once, the soft keys of its groups
        private void MainUserUpdate(IUser user)
        {
            SwUser main = _mainUser as SwUser;
            // The match is by name only; a user whose name differs from the operator's cn is
            // ignored.
            if (main == null || user.name != main.cn) return;
            main.e164 = user.e164;
            main.h323 = user.h323;
            main.node = user.node;
            mainUserRecord = user;
            // Soft keys already created from the initialize record are not rebuilt.
            if (softKeys.Items.Count == 0) CreateSoftKeys(user);
        }

        public void GuiVersionCompleted(string firmwarVersion, string gkID, string location, string serialNumber, int version)
        {
            this.version = version;
            this.location = location;
            // The tooltip has four lines: system name, location, firmware and SOAP version.
            sessionOMeter.ToolTip = string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7}",
                ResMan.GetString("strSessionSystemName"), gkID, ResMan.GetString("strSessionLocation"), location,
                ResMan.GetString("strSessionFW"), firmwarVersion, ResMan.GetString("strSessionSoapVersion"), version);
        }

        public void GuiNotify(IPbxNotify notification, string info)
        {
            // The busy fields get every notification, before the switch below handles it.
            if (_busyFields != null) _busyFields.GuiNotify(notification, info);
            switch (notification)
            {
                case IPbxNotify.SessionLost:
                    SessionLost();
                    break;
                case IPbxNotify.DemoExpired:
                    // An expired demo ends the session with no reconnect, and the flag stays set.
                    demoExpired = true;
                    sessionReconnect.Stop();
                    pbx.PbxShutdown();
                    sessionOMeter.SessionState = SessionOMeterControl.State.Disconnected;
                    alarmControl.GuiLogWarning(info, null);
                    break;
                case IPbxNotify.Limiter:
                case IPbxNotify.Warning:
                    alarmControl.GuiLogWarning(info, null);
                    break;
                case IPbxNotify.LicOk:
                case IPbxNotify.TextInfo:
                    alarmControl.StatusInfo(info);
                    break;
                case IPbxNotify.RootStandby_Connected:
                case IPbxNotify.RootStandby_OperatorRegistered:
                    sessionOMeter.SessionState = SessionOMeterControl.State.ConnectedStandby;
                    break;
                case IPbxNotify.RootStandby_Disconnected:
                case IPbxNotify.RootStandby_OperatorUnregistered:
                    // Only a standby that was shown drops back to Connected, so a disconnected
                    // meter stays as it is.
                    if (sessionOMeter.SessionState == SessionOMeterControl.State.ConnectedStandby)
                        sessionOMeter.SessionState = SessionOMeterControl.State.Connected;
                    break;
                default:
                    if (Tracer.traceToBuf) Tracer.WriteLine("GuiNotify: {0} {1}", notification, info);
                    // Notifications not handled above are traced and passed on to the screens.
                    GuiNotifyScreens(notification, info);
                    break;
            }
        }

        public void GuiLogException(string info, Exception exc)
        {
            alarmControl.GuiLogException(info, exc);
        }

        public void GuiLogWarning(string info, Exception exc)
        {
            alarmControl.GuiLogWarning(info, exc);
        }

        #endregion
    }
}
