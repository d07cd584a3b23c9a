using System;
using System.Windows.Input;
using RelayCommands;

namespace Presentation
{
    /// <summary>
    /// View model for the single sign-on dialog, which asks for the user's e-mail address. Url is
    /// the identity provider's sign-in address that the SAML view opens.
    /// </summary>
    public class SecurityViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the address set by SeldaNixData.SetData reaches every later SAML view.
        /// </summary>
        public static string Url { get; set; }

        private string m_username;
        public string UserName
        {
            get { return m_username; }
            set
            {
                m_username = value;
                RaisePropertyChanged("UserName");
            }
        }

        public ICommand UpdateUserName { get; set; }

        public SecurityViewModel()
        {
            UpdateUserName = UpdateUserName ?? new RelayCommand(UpdateValues);
        }

        public void UpdateValues(object objs)
        {
            this.UpdateValueDone(this, new EventArgs());
        }

        public override void UpdateValueDone(object objs, EventArgs e)
        {
            base.UpdateValueDone(this, new EventArgs());
        }
    }
}
