/*
 * A WPF window shows the view model assigned to ActiveViewData and hides itself instead of
 * closing. It hides when the user closes it or when that view model raises UpdateDone. Both paths
 * go through HideDialog, which marshals Hide onto the window's dispatcher. Resizes shift Top and
 * Left so the window keeps its centre point on screen.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using Infrastructure;


namespace Presentation
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private ViewModelBase _data;
        private ViewModelBase m_activeview;


        public MainWindow()
        {
            InitializeComponent();
            var icon = new Uri("pack://application:,,,/Presentation;component/Image/title.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(icon);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void _data_UpdateDone(object sender, EventArgs e)
        {
            HideDialog();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window instance alive, so it can be shown again after
            // being hidden.
            e.Cancel = true;
            HideDialog();
        }

        public void HideDialog()
        {
            // Invoke runs Hide on the window's own thread and waits for it, so UpdateDone raised
            // from another thread can still hide the window.
            this.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
            {
                Hide();
            }));
        }

        public ViewModelBase ActiveViewData
        {
            get { return m_activeview; }
            set 
            { 
                m_activeview = value;
                // Any exception from setting DataContext or swapping handlers is swallowed.
                // m_activeview is already set by then, even if _data was not updated or no
                // notification went out.
                try 
                {
                    this.DataContext = value;
                    // The handler moves from the earlier view model to this one, so only the view
                    // model shown hides this window, once. A null value is shown without one.
                    if (_data != null) { _data.UpdateDone -= new EventHandler(_data_UpdateDone); }
                    _data = value;
                    if (_data != null) { _data.UpdateDone += new EventHandler(_data_UpdateDone); }
                    if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("ActiveViewData")); }
                } catch (Exception)
                {

                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (sizeInfo.HeightChanged)
            {
                // If the height shrinks from 400 to 300, Top grows by 50, so the vertical centre
                // stays put; growing gives a negative shift that moves the window up.
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            }

            if (sizeInfo.WidthChanged)
            {
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
            }
        }
    }
}
