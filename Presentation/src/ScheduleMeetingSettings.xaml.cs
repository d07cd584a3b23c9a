/*
 * WPF control whose cancel handler marks the shared view model's result false, then runs the
 * clicked button's command.
 */
using System.Windows.Controls;
using System.Windows;

namespace Presentation
{
    public partial class ScheduleMeetingSettings : UserControl
    {
        public ScheduleMeetingSettings()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Set first so the command already sees false.
            ScheduleMeetingSettingsViewModel.Instance.Result = false;
            button.Command.Execute(button.CommandParameter);
        }
    }
}
