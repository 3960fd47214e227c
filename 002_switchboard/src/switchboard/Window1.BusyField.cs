using System;
using System.Windows;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The busy lamp field: BusyFields, created when the window loads, shown in its own window, in the
    /// search area (bfInAppMainControl) or at the left of the main window (bfInAppLeftControl).
    /// </summary>
    public partial class Window1
    {
        private BusyFields _busyFields;
        private SwNotify_CommonAppInfo swNotifyCommonAppInfo;

        public BusyFields busyFields { get { return _busyFields; } }

        // blf-deactivate: the lamps are not updated
        public bool blfNoUpdates { get { return _blfDeactivate; } }

        // the busy lamp field is at the main window's left: its toolbar button is not needed
        public bool blfHideFromMainMenu
        {
            get { return busyFieldButton.Visibility != Visibility.Visible; }
            // true collapses the button. The getter also reports true for a Hidden button.
            set { busyFieldButton.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        public void Add_SwNotify_CommonAppInfo(SwNotify_CommonAppInfo handler)
        {
            swNotifyCommonAppInfo += handler;
        }

        public void GuiClearWarningStatus()
        {
            alarmControl.ClearStatusWarning();
        }

        /// <summary>
        /// Registered before reading, so the busy lamp field's state is still written out when
        /// reading fails.
        /// </summary>
        private void CreateBusyFields()
        {
            _busyFields = new BusyFields();
            persistenceHandlers.Add(_busyFields);
            try
            {
                _busyFields.ReadPersistenceInfo(UtilFileIO.ReadFromApplicationData(guiStatesFile));
            }
            catch (Exception)
            {
                // logged by BusyFields, which keeps its file from being overwritten
            }
        }

        /// <summary>
        /// Forwarded to every subscriber added through Add_SwNotify_CommonAppInfo.
        /// </summary>
        private void Window1_Activated(object sender, EventArgs e)
        {
            if (swNotifyCommonAppInfo != null) swNotifyCommonAppInfo(ICommonAppInfo.Activated);
        }

        private void BusyField_Executed()
        {
            if (_busyFields != null) _busyFields.BusyFieldCommand();
        }

        private void ToggleBFTab_Executed()
        {
            if (_busyFields != null) _busyFields.ToggleBFTab();
        }
    }
}
