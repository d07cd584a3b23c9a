using System.Windows;
using System.Windows.Controls;

namespace Presentation
{
    /// <summary>
    /// Default meeting settings view of AdvanceMeetingSettingViewModel.
    /// </summary>
    public partial class AdvanceMeetingSettings : UserControl
    {
        public AdvanceMeetingSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click runs before the button's command, so the dialog closes with the declined
        /// result already set.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            AdvanceMeetingSettingViewModel.Instance.Result = false;
        }
    }
}
