/*
 * Models a two-button confirmation dialog with an optional check box, exposing message text,
 * button captions, visibility flags and margins for binding. Pressing the first button records a
 * true result, the second records false, and both then call UpdateValueDone so the base class can
 * report that the dialog is done. Change notifications fire only on real changes, except
 * IsChecked, which notifies on every set; DialogResult never notifies.
 */
using RelayCommands;
using System;
using System.Windows;
using System.Windows.Input;

namespace Presentation
{
    public class MoreThanTwentyFiveParticipantsViewModel: ViewModelBase
    {
        public MoreThanTwentyFiveParticipantsViewModel()
        {
            // Each command property is still null at this point, so a new RelayCommand without a
            // can-execute predicate is always created.
            this.Btn1Command = this.Btn1Command ?? new RelayCommand(this.Btn1CommandExecute, null);
            this.Btn2Command = this.Btn2Command ?? new RelayCommand(this.Btn2CommandExecute, null);
            this.ChkBoxCommand = this.ChkBoxCommand ?? new RelayCommand(this.ChkBoxCommandExecute, null);

            // The field defaults are already false and an all-zero Thickness, so these assignments
            // pass the inequality checks unchanged and raise no PropertyChanged.
            this.CheckBoxVisibility = false;
            Btn1Margin = new Thickness(0, 0, 0, 0);
            Btn2Margin = new Thickness(0, 0, 0, 0);
            ChkBxMargin = new Thickness(0, 0, 0, 0);

        }
        /// <summary>
        /// Created once when the type initializes; its properties and result carry over from one
        /// showing to the next unless reassigned.
        /// </summary>
        public static MoreThanTwentyFiveParticipantsViewModel Instance = new MoreThanTwentyFiveParticipantsViewModel();
        public ICommand Btn1Command { get; set; }

        public ICommand Btn2Command { get; set; }
        public ICommand ChkBoxCommand { get; set; }

        private bool _dialogResult;
        /// <summary>
        /// Assigned through the backing field by the button handlers and raises no change
        /// notification, so callers should read it once the dialog has completed.
        /// </summary>
        public bool DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Notifies even when the new value equals the old one.
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        private string _btn1Content;
        public string Btn1Content
        {
            get { return _btn1Content; }
            set
            {
                if (_btn1Content != value)
                {
                    _btn1Content = value;
                    RaisePropertyChanged("Btn1Content");
                }
            }
        }


        private string _btn2Content;
        public string Btn2Content
        {
            get { return _btn2Content; }
            set
            {
                if (_btn2Content != value)
                {
                    _btn2Content = value;
                    RaisePropertyChanged("Btn2Content");
                }
            }
        }

        /// <summary>
        /// The field name refers to the first button, but it backs the single BtnVisibility
        /// property.
        /// </summary>
        private bool btn1Visibility;
        public bool BtnVisibility
        {
            get { return btn1Visibility; }
            set
            {
                if (btn1Visibility != value)
                {
                    btn1Visibility = value;
                    RaisePropertyChanged("BtnVisibility");
                }
            }
        }

        private bool _checkBoxVisibility;
        public bool CheckBoxVisibility
        {
            get { return _checkBoxVisibility; }
            set
            {
                if (_checkBoxVisibility != value)
                {
                    _checkBoxVisibility = value;
                    RaisePropertyChanged("CheckBoxVisibility");
                }
            }
        }

        private Thickness _btn1Margin;
        public Thickness Btn1Margin
        {
            get { return _btn1Margin; }
            set
            {
                if (_btn1Margin != value)
                {
                    _btn1Margin = value;
                    RaisePropertyChanged("Btn1Margin");
                }
            }
        }

        private Thickness _btn2Margin;
        public Thickness Btn2Margin
        {
            get { return _btn2Margin; }
            set
            {
                if (_btn2Margin != value)
                {
                    _btn2Margin = value;
                    RaisePropertyChanged("Btn2Margin");
                }
            }
        }

        private Thickness _chkBxMargin;
        public Thickness ChkBxMargin
        {
            get { return _chkBxMargin; }
            set
            {
                if (_chkBxMargin != value)
                {
                    _chkBxMargin = value;
                    RaisePropertyChanged("ChkBxMargin");
                }
            }
        }

        #region Handlers

        /// <summary>
        /// The result is stored before UpdateValueDone runs, so anything handling completion reads
        /// true.
        /// </summary>
        private void Btn1CommandExecute(object objs)
        {
            this._dialogResult = true;
            this.UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Stores false, which is also the value before any press; only the completion signal
        /// distinguishes a second-button press from no press.
        /// </summary>
        private void Btn2CommandExecute(object objs)
        {
            this._dialogResult = false;
            this.UpdateValueDone(this, new EventArgs());
        }

        private void ChkBoxCommandExecute(object objs)
        {

        }

        #endregion
    }

}
