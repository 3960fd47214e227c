using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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

        // the splitter sets the column's width over the style's binding: the width goes to WidthCol1, which the style shows again
        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Invariant culture keeps the decimal point in any locale, e.g. "250.5". Clearing the
            // local value lets the style's binding apply again.
            viewModel.WidthCol1 = column1.ActualWidth.ToString(CultureInfo.InvariantCulture);
            column1.ClearValue(ColumnDefinition.WidthProperty);
        }
    }
}
