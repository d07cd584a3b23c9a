/*
 * Validates an optional e-mail address before an error report is confirmed: SendReport runs
 * SendErrorReport, which either completes through UpdateValueDone or shows an inline error.
 * ErrorText and IsNotValidEmail change together, hidden on success and set to a message and
 * Visible on failure.
 */
using System;
using RelayCommands;
using System.Windows.Input;
using Infrastructure;
using System.Net.Mail;
using System.Windows;

namespace Presentation
{
    public  class SendErrorReportViewModel : ViewModelBase
    {
        public static SendErrorReportViewModel Instance = new SendErrorReportViewModel();

        private string m_text;
        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                RaisePropertyChanged("Text");
            }
        }

        private string m_email;
        public string Email
        {
            get { return m_email; }
            set
            {
                m_email = value;
                RaisePropertyChanged("Email");
            }
        }


        private string error_text;
        public string ErrorText { get { return error_text; } set { error_text = value; RaisePropertyChanged("ErrorText"); } }

        private Visibility is_notvalidemail;
        public Visibility IsNotValidEmail { get { return is_notvalidemail; } set { is_notvalidemail = value; RaisePropertyChanged("IsNotValidEmail"); } }


        public ICommand SendReport { get; set; }
        public SendErrorReportViewModel()
        {
            this.SendReport = this.SendReport ?? new RelayCommand(this.SendErrorReport, null);
            // Starts hidden so no error shows before the first attempt.
            IsNotValidEmail = Visibility.Collapsed;
        }
        public void SendErrorReport(object obj)
        {
            try
            {
                // ErrorText is cleared and hidden only after the address parses, so a failed check
                // leaves the error text in place.
                if (!string.IsNullOrEmpty(Email)) { var m = new MailAddress(Email); } ErrorText = string.Empty;
                IsNotValidEmail = Visibility.Collapsed;
                UpdateValueDone(this, new EventArgs());

            }
            catch
            {
                ErrorText = "Not a valid Email";
                IsNotValidEmail = Visibility.Visible;

            }
        }
        /// <summary>
        /// Discards the given arguments and forwards this instance with new EventArgs to the base.
        /// </summary>
        public override void UpdateValueDone(object objs, EventArgs e)
        {
            base.UpdateValueDone(this, new EventArgs());
        }
    }
}
