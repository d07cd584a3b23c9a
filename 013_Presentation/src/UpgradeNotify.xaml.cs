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

        static readonly string O365Url = "https://www.office.com/";

        public UpgradeNotify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the Office 365 page with the shell's default handler; the button's command then
        /// closes the dialog. A failure to launch is ignored.
        /// </summary>
        private void GetO365_Click(object sender, RoutedEventArgs e)
        {
            isGetO365Clicked = true;
            try
            {
                System.Diagnostics.Process.Start(O365Url);
            }
            catch
            {
            }
        }
    }
}
