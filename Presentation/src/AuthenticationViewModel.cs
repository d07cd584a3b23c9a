/*
 * Backs a sign-in form: holds a user name, a SecureString password and an account-locked flag, and
 * validates the password through IDataErrorInfo. Two commands drive it: UpdateUserName runs
 * UpdateValues, and ChangeUserName runs CheckUserValues, which first sets IsUserChangeClicked;
 * both end in UpdateValueDone, which hands off to the base class. Every indexer lookup also raises
 * IsValidSave, so a control bound to it re-reads whether a password is present.
 */
using System;
namespace Presentation
{
    using System.Windows.Input;
    using RelayCommands;
    using System.Security;
	using System.ComponentModel;

	public class AuthenticationViewModel : Presentation.ViewModelBase, IDataErrorInfo
    {
        #region Members

        /// <summary>
        /// IsAccountLocked raises this event as well as the base one that bindings listen to.
        /// SecurePassword and IsValidSave raise only the base one, through RaisePropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
		private string _error = string.Empty;

        private SecureString _securePassword;
        public SecureString SecurePassword
        {
            get
            {
                return _securePassword;
            }

            set
            {
                // Reference comparison: assigning the same SecureString object again raises
                // nothing, even if its contents changed in between.
                if (_securePassword != value)
                {
                    _securePassword = value;
                    RaisePropertyChanged("SecurePassword");
                }
            }
        }

        public string UserName 
        { 
           get;
           set;
        }

        public bool IsUserChangeClicked
        {
            get;
            set;
        }

        public bool IsValidSave
        {
            get
            {
                // Example: null or an empty SecureString yields false; a one-character password
                // yields true.
                if (SecurePassword == null || SecurePassword.Length == 0)
                {
                    return false;
                }
                else 
                {
                    return true;
                }
            }
        }
 
           
        #endregion
        #region Constructors

		public AuthenticationViewModel()
        {
            UpdateUserName = UpdateUserName ?? new RelayCommand(UpdateValues);
			ChangeUserName = ChangeUserName ?? new RelayCommand(CheckUserValues);
        }

        #endregion

		private bool _isAccountLocked;
		public bool IsAccountLocked
		{
			get
			{
				return _isAccountLocked;
			}
			set
			{
				_isAccountLocked = value;
				RaisePropertyChanged("IsAccountLocked");
				if (PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("IsAccountLocked"));
				}
			}
		}

		public string Error { get { return _error; } }
		
        public string this[string columnName]
        {
            get
            {
                // Cleared on every lookup, so a column other than SecurePassword always reports an
                // empty string, and Error reflects only the most recent lookup.
                _error = string.Empty;
                if (columnName == "SecurePassword")
                {
                    if (SecurePassword == null || SecurePassword.Length == 0)
                    {
                        _error = "Password is required!";
                    }
                }

                // Raised on every lookup, whatever the column, so IsValidSave is re-evaluated each
                // time validation runs.
                RaisePropertyChanged("IsValidSave");
                return _error;
            }
        }

        #region Methods
       
        public ICommand UpdateUserName { get; set; }
		public ICommand ChangeUserName { get; set; }

        public void UpdateValues(object objs)
        {
            this.UpdateValueDone(this, new EventArgs());
        }

		public void CheckUserValues(object objs)
		{
			// Set before the hand-off, so it is already true when UpdateValueDone runs; nothing in
			// this class sets it back to false.
			this.IsUserChangeClicked = true;
			this.UpdateValueDone(this, new EventArgs());
		}

        public override void UpdateValueDone(object objs, EventArgs e)
        {
            base.UpdateValueDone(this, new EventArgs());
        }

        #endregion
    }
}
