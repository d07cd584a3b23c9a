using System.Windows;
using System.Windows.Controls;

namespace Presentation
{
    /// <summary>
    /// Sign-in view of AuthenticationViewModel.
    /// </summary>
    public partial class Authentication : UserControl
    {
        public Authentication()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            AuthenticationViewModel model = DataContext as AuthenticationViewModel;
            if (model != null)
            {
                // Each read gives a new copy, so the view model sees a new instance and notifies.
                model.SecurePassword = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
