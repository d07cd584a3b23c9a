/*
 * Drives a generic two-button dialog with an optional check box: bindable text, visibility and
 * margin properties describe the layout, and two commands record the user's choice. Either button
 * stores true or false in the dialog result and then calls UpdateValueDone, leaving it to the base
 * class to signal that the dialog is finished. Most setters raise PropertyChanged only when the
 * value actually changes; IsChecked raises it on every assignment, and DialogResult raises
 * nothing.
 */
using RelayCommands;
using System;
using System.Windows;
using System.Windows.Input;

namespace Presentation
{
    public class CommonDialogViewModel : ViewModelBase
    {
      
        public CommonDialogViewModel()
        {
            // Command properties start null, so each one is always a fresh RelayCommand with no
            // can-execute predicate.
            this.Btn1Command = this.Btn1Command ?? new RelayCommand(this.Btn1CommandExecute, null);
            this.Btn2Command = this.Btn2Command ?? new RelayCommand(this.Btn2CommandExecute, null);
            this.ChkBoxCommand = this.ChkBoxCommand ?? new RelayCommand(this.ChkBoxCommandExecute, null);

            // These values match the field defaults (false and an all-zero Thickness), so the
            // equality checks in the setters keep any PropertyChanged from firing here.
            this.CheckBoxVisibility = false;
            Btn1Margin = new Thickness(0, 0, 0, 0);
            Btn2Margin = new Thickness(0, 0, 0, 0);
            ChkBxMargin = new Thickness(0, 0, 0, 0);

        }
        /// <summary>
        /// Shared instance built once at type initialization, so message, button text and result
        /// persist between uses until someone assigns them again.
        /// </summary>
        public static CommonDialogViewModel Instance = new CommonDialogViewModel();
        public ICommand Btn1Command { get; set; }

        public ICommand Btn2Command { get; set; }
        public ICommand ChkBoxCommand { get; set; }

        private bool _dialogResult;
        /// <summary>
        /// The button handlers write the field directly and no change notification is raised, so
        /// the value must be read after a button press rather than observed through a binding.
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
        /// Named for the first button, but it is the backing field of BtnVisibility.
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
        /// Sets the result before UpdateValueDone so whatever reacts to completion already sees
        /// true.
        /// </summary>
        private void Btn1CommandExecute(object objs)
        {
            this._dialogResult = true;
            this.UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Follows the same order as the first button but stores false. A fresh instance also reads
        /// false before any press, so this case differs from that one only in that completion is
        /// signaled.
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
