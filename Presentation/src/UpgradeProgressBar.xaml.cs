using System.Windows;

namespace Presentation
{
    /// <summary>
    /// Progress window of the add-in upgrade. SeldaNixData opens and closes it.
    /// </summary>
    public partial class UpgradeProgressBar : Window
    {
        public UpgradeProgressBar()
        {
            InitializeComponent();
        }
    }
}
