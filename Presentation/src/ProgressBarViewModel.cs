/*
 * Holds a shared busy flag for a progress indicator; setting IsBusy raises no change notification.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Presentation
{
    public class ProgressBarViewModel : ViewModelBase, INotifyPropertyChanged
    {
        public static ProgressBarViewModel Instance = new ProgressBarViewModel();

        public bool IsBusy { get; set; }


        public ProgressBarViewModel()
        {
        }


    }
}
