using System.Windows.Controls;

namespace switchboard
{
    /// <summary>
    /// A host of the busy lamp field in the main window (Window1.bfInAppMainControl in the search area,
    /// bfInAppLeftControl at the left), shaped like BFWindow: BusyFields puts the BFControl into bfWindowPanel.
    /// </summary>
    public partial class BFInAppControl : UserControl
    {
        internal BFWindowViewModel viewModel;

        public BFInAppControl()
        {
            InitializeComponent();

            viewModel = new BFWindowViewModel();
            DataContext = viewModel;
        }
    }
}
