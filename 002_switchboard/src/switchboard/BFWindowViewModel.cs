using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// Where the busy lamp field is shown: in its own window, in the main window's search area, or at its left.
    /// </summary>
    public enum BFControlPosition
    {
        /// <summary>
        /// unknown is the enum's default value, 0.
        /// </summary>
        unknown,
        SeparateWindow,
        InMainWindow,
        InMainWindowLeft
    }

    /// <summary>
    /// A host of the busy lamp field (BFWindow, and the two hosts in the main window): its title, the width of its
    /// column, the layout it selects and whether it offers the search toggle.
    /// </summary>
    public class BFWindowViewModel : INotifyPropertyChanged
    {
        private string _title;
        private string _widthCol1 = "300";
        private int _layoutSelector;
        private Visibility _toggleSearchVisibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public ISwitchboardApp swApp;

        public BFWindowViewModel()
        {
            // This is taken once, at construction. It is null if there is no main window yet or if
            // the main window does not implement ISwitchboardApp.
            swApp = Application.Current.MainWindow as ISwitchboardApp;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; Notify("Title"); }
        }

        public string WidthCol1
        {
            get { return _widthCol1; }
            set { _widthCol1 = value; Notify("WidthCol1"); }
        }

        public int LayoutSelector
        {
            get { return _layoutSelector; }
            set { _layoutSelector = value; Notify("LayoutSelector"); }
        }

        public Visibility ToggleSearchVisibility
        {
            get { return _toggleSearchVisibility; }
            set { _toggleSearchVisibility = value; Notify("ToggleSearchVisibility"); }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A lamp's calls asked for its tooltip (PbxGetCallsAsync); the answer counts while the tooltip shows this lamp.
    /// </summary>
    public class BFGetCallsContextInfo
    {
        public BFEntry bfe;
        public BFEntryToolTipViewModel vm;
        public ToolTip tt;

        public BFGetCallsContextInfo(BFEntry bfe, BFEntryToolTipViewModel vm, ToolTip tt)
        {
            this.bfe = bfe;
            this.vm = vm;
            this.tt = tt;
        }

        /// <summary>
        /// This is true only while the context still holds all three and the tooltip's view model
        /// still shows this lamp. After Clear, or once the tooltip shows another entry, it is
        /// false, so a late answer must not be applied.
        /// </summary>
        public bool IsCurrent()
        {
            return bfe != null && vm != null && tt != null && vm.Entry == bfe;
        }

        /// <summary>
        /// After Clear, IsCurrent is always false.
        /// </summary>
        public virtual void Clear()
        {
            bfe = null;
            vm = null;
            tt = null;
        }
    }

    /// <summary>
    /// The name of a caller of a lamp's call asked for (DirectoryReverseLookupForNumber), for the call of confID in the tooltip.
    /// </summary>
    public class BFDirectoryLookupContextInfo : BFGetCallsContextInfo
    {
        public string confID;

        public BFDirectoryLookupContextInfo(string confID, BFEntry bfe, BFEntryToolTipViewModel vm, ToolTip tt)
            : base(bfe, vm, tt)
        {
            this.confID = confID;
        }

        public override void Clear()
        {
            // The derived class clears its own field first, then the shared ones through the base.
            confID = null;
            base.Clear();
        }
    }
}
