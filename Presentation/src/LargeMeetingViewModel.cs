/*
 * Backs a two-button popup dialog that can also show a checkbox. Its text, visibility and margin
 * properties raise change notifications through RaisePropertyChanged so the view can refresh. The
 * three commands send clicks to the private handlers. Each button handler records which button was
 * pressed in the dialog result field and then calls UpdateValueDone with this instance, so a
 * listener can read DialogResult after that call. A shared static instance sits alongside the
 * public constructor, so callers can reuse one dialog state or create their own.
 */
using RelayCommands;
using System;
using System.Windows;
using System.Windows.Input;

namespace Presentation
{
    /// <summary>
    /// Class to handle popup dialog template view.
    /// </summary>
    public class LargeMeetingViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once when the type is first used, so values set for one popup stay in place
        /// until they are overwritten.
        /// </summary>
        public static LargeMeetingViewModel Instance = new LargeMeetingViewModel();

        public LargeMeetingViewModel()
        {
            // The command properties are still null when the constructor runs, so each ?? always
            // creates a new RelayCommand bound to its handler.
            Btn1Command = Btn1Command ?? new RelayCommand(Btn1CommandExecute);
            Btn2Command = Btn2Command ?? new RelayCommand(Btn2CommandExecute);
            ChkBoxCommand = ChkBoxCommand ?? new RelayCommand(ChkBoxCommandExecute);

            // The checkbox starts hidden and all three margins start at zero; these equal the
            // field defaults, so the comparing setters raise no notifications here.
            CheckBoxVisibility = false;
            Btn1Margin = new Thickness(0, 0, 0, 0);
            Btn2Margin = new Thickness(0, 0, 0, 0);
            ChkBxMargin = new Thickness(0, 0, 0, 0);
        }

        public ICommand Btn1Command { get; set; }
        public ICommand Btn2Command { get; set; }
        public ICommand ChkBoxCommand { get; set; }

        /// <summary>
        /// The button handlers write this field directly rather than going through the DialogResult
        /// property.
        /// </summary>
        private bool _dialogResult;

        private bool _isChecked;
        /// <summary>
        /// true for yes and false for no
        /// </summary>
        public bool DialogResult
        {
            get { return _dialogResult; }
            // This setter raises no change notification, so bindings to DialogResult do not
            // refresh; read it after UpdateValueDone has been called.
            set { _dialogResult = value; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Unlike the other setters, this one raises IsChecked even when the value is
                // unchanged.
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        private string _message;
        /// <summary>
        /// notification message
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // Notification is skipped when the text is equal, so assigning the same message
                // twice raises only one change.
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        private string _btn1Content;
        /// <summary>
        /// btn1 content
        /// </summary>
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
        /// <summary>
        /// btn2 content
        /// </summary>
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
        /// This is the only flag behind BtnVisibility, and its changes are raised under that
        /// property name.
        /// </summary>
        private bool btn1Visibility;
        /// <summary>
        /// Button Visibility
        /// </summary>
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
        /// <summary>
        /// chk box Visibility
        /// </summary>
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
        /// <summary>
        /// btn1 margin
        /// </summary>
        public Thickness Btn1Margin
        {
            get { return _btn1Margin; }
            set
            {
                // Thickness compares all four sides, so setting an equal margin raises nothing.
                if (_btn1Margin != value)
                {
                    _btn1Margin = value;
                    RaisePropertyChanged("Btn1Margin");
                }
            }
        }

        private Thickness _btn2Margin;
        /// <summary>
        /// btn2 margin
        /// </summary>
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
        /// <summary>
        /// chk bx margin
        /// </summary>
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

        /// <summary>
        /// Button 1 click to close notification
        /// </summary>
        /// <param name="objs"></param>
        private void Btn1CommandExecute(object objs)
        {
            // Button 1 maps to a true result. The field is set before UpdateValueDone, so the
            // value is already in place for anything reacting to that call.
            _dialogResult = true;
            UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Button 2 click to close notification
        /// </summary>
        /// <param name="objs"></param>
        private void Btn2CommandExecute(object objs)
        {
            // Button 2 maps to false and follows the same order as Btn1CommandExecute.
            _dialogResult = false;
            UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Empty handler: invoking the checkbox command changes no state here.
        /// </summary>
        private void ChkBoxCommandExecute(object objs)
        {
        }

    }
}
