/*
 * A base view model supplies property change notification and an UpdateDone event. Derived view
 * models raise that event through the virtual UpdateValueDone to tell a host they are finished.
 */
using System.ComponentModel;
using System;

namespace Presentation
{

    public class ViewModelBase : INotifyPropertyChanged
    {
        #region constructor
        public ViewModelBase()
        {
        }

        #endregion

        #region notify property

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion

        #region event handler
        public event EventHandler UpdateDone;
        public virtual void UpdateValueDone(object sender, EventArgs e)
        {
            // The sender is passed on unchanged, and nothing is raised when no handler is
            // attached.
            if (UpdateDone != null) { UpdateDone(sender, new EventArgs()); }
        }
        #endregion
    }
}
