using System.Windows;
using System.Windows.Controls;

namespace Presentation
{
    /// <summary>
    /// View of UpgradeNotifyModel. isGetO365Clicked tells the caller that the user chose to get
    /// Office 365; SeldaNixData clears it before each showing.
    /// </summary>
    public partial class UpgradeNotify : UserControl
    {
        public static bool isGetO365Clicked;

        public UpgradeNotify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the choice for the caller; the button's command then closes the dialog.
        /// </summary>
        private void GetO365_Click(object sender, RoutedEventArgs e)
        {
            isGetO365Clicked = true;
        }

        /// <summary>
        /// The model has no command for it; SendLogs closes the dialog and asks for the logs.
        /// </summary>
        private void SendLogs_Click(object sender, RoutedEventArgs e)
        {
            UpgradeNotifyModel.Instance.SendLogs(null);
        }
    }
}
