using System.Windows;
using System.Windows.Controls;

namespace switchboard
{
    public partial class MessagesConfigControl : UserControl
    {
        private MessagesConfigViewModel messagesConfigViewModel;

        public MessagesConfigControl()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            messagesConfigViewModel = this.DataContext as MessagesConfigViewModel;
        }
    }
}
