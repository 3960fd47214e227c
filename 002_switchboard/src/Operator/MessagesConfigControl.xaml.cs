/*
 * Caches the control's DataContext as a MessagesConfigViewModel each time it changes; the Add and
 * Remove button handlers then use that cached view model to append a default message template or
 * drop the list's selected entry.
 */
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
            // Holds null when the new DataContext is not a MessagesConfigViewModel.
            messagesConfigViewModel = this.DataContext as MessagesConfigViewModel;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            messagesConfigViewModel.AddEntry(new pelvovo.pbx.MessageTemplateConfig());
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            MessageTemplateEntry entry = listViewTemplates.SelectedItem as MessageTemplateEntry;
            // Does nothing when no row is selected.
            if (entry != null) messagesConfigViewModel.MessageEntries.Remove(entry);
        }
    }
}
