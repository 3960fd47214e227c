using System.Windows;
using System.Windows.Controls;

namespace switchboard
{
    /// <summary>
    /// The settings of a waiting queue (WqConfigViewModel): name, night-switch mode, diversion, time maps; in user
    /// mode the queue's night-switch view, in admin mode the configuration dialog's queue tab.
    /// </summary>
    public partial class WQConfigControl : UserControl
    {
        // the night-switch mode was chosen in the mode menu (BoolStateEntry)
        public event RoutedEventHandler ModeChanged;

        public WQConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model calls back through parent to reach NightSwitchModeChanged, so each new
        /// WqConfigViewModel is given this control. A null or different DataContext is ignored.
        /// </summary>
        private void WQConfigControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WqConfigViewModel viewModel = e.NewValue as WqConfigViewModel;
            if (viewModel != null) viewModel.parent = this;
        }

        public void NightSwitchModeChanged()
        {
            if (ModeChanged != null) ModeChanged(this, new RoutedEventArgs());
        }
    }
}
