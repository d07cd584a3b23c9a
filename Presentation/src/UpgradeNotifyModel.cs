/*
 * Backs an upgrade notice that offers to continue or to uninstall, alongside version and
 * license-address text. Its commands record the choice in static flags shared by all instances,
 * set the dialog result, and finish through UpdateValueDone, which forwards to the base class.
 * Visibility of the check box and the uninstall button is copied from configuration when an
 * instance is built. SendLogs sets a flag and raises SendLogs_Event when it has subscribers.
 */
using Utils;
using RelayCommands;
using System;
using System.Windows.Input;
using Infrastructure.Model;
using System.Windows.Forms;


namespace Presentation
{
    public class UpgradeNotifyModel : ViewModelBase
    {
        public static UpgradeNotifyModel Instance = new UpgradeNotifyModel();

        /// <summary>
        /// Static, so a choice made through any instance is visible through the type and stays set
        /// until another button handler overwrites it.
        /// </summary>
        public static bool isUninstallClicked;
        public static bool isContinueClicked;
        public static bool isCancelled;
        public bool Send_Error_Logs { get; private set; }

        public event System.EventHandler SendLogs_Event;

        public UpgradeNotifyModel()
        {
            this.BtnCommand = this.BtnCommand ?? new RelayCommand(this.BtnCommandExecute, null);
            this.BtnCommandUninstall = this.BtnCommandUninstall ?? new RelayCommand(this.BtnCommandUninstallExecute, null);
            this.ChkBoxCommand = this.ChkBoxCommand ?? new RelayCommand(this.ChkBoxCommandExecute, null);
            // Read once here; because Instance is created at type initialization, later
            // configuration changes do not reach it unless these properties are assigned again.
            this.CheckBoxUpgradeVisibility = Infrastructure.Model.Configuration.Instance.O365Continue;
            this.UninstallVisibility = Infrastructure.Model.Configuration.Instance.O365Uninstall;
            // Close ends the dialog without touching DialogResult, so on a fresh instance the
            // result stays false.
            this.Close = Close ?? new RelayCommand(this.UpdateValues, null);

        }
        public ICommand BtnCommand { get; set; }

        public ICommand BtnCommandUninstall { get; set; }
        public ICommand ChkBoxCommand { get; set; }

        public string ProductVersion
        {
            get
            {
                return Infrastructure.Model.Settings.VersionInfo;
            }
        }
        public string EulaUrl
        {
            get
            {
                return "https://www.vendor.example/site/desktop-eula?ll=en";
            }
        }

        public ICommand Close { get; set; }

        /// <summary>
        /// The flag is set regardless; UpdateValueDone and then SendLogs_Event run only when the
        /// event has a subscriber.
        /// </summary>
        public void SendLogs(object objs)
        {
            this.Send_Error_Logs = true;
            if (null != SendLogs_Event)
            {
                UpdateValueDone(this, new EventArgs());
                SendLogs_Event(this, new EventArgs());
            }
        }


        private bool _dialogResult;
        /// <summary>
        /// Raises no change notification; the handlers write the field directly.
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

        private bool btnVisibility;
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool BtnUpgradeVisibility
        {
            get { return btnVisibility; }
            set
            {
                if (btnVisibility != value)
                {
                    btnVisibility = value;
                    RaisePropertyChanged("BtnUpgradeVisibility");
                }
            }
        }

        private bool _checkBoxVisibility;
        public bool CheckBoxUpgradeVisibility
        {
            get { return _checkBoxVisibility; }
            set
            {
                if (_checkBoxVisibility != value)
                {
                    _checkBoxVisibility = value;
                    RaisePropertyChanged("CheckBoxUpgradeVisibility");
                }
            }
        }
        private bool _uninstallVisibility;
        public bool UninstallVisibility
        {
            get { return _uninstallVisibility; }
            set
            {
                if (_uninstallVisibility != value)
                {
                    _uninstallVisibility = value;
                    RaisePropertyChanged("UninstallVisibility");
                }
            }
        }
        public void UpdateValues(object objs)
        {
            UpdateValueDone(this, new EventArgs());
        }

        #region Handlers

        /// <summary>
        /// Replaces the sender and arguments with this instance and fresh EventArgs before calling
        /// the base.
        /// </summary>
        public override void UpdateValueDone(object objs, EventArgs e)
        {
            base.UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// The flags are set before completion so code reacting to it sees continue true and
        /// uninstall false.
        /// </summary>
        private void BtnCommandExecute(object objs)
        {
            isContinueClicked = true;
            isUninstallClicked = false;
            this._dialogResult = true;
            this.UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Both outcomes of Utility.Uninstall end the same way with a true result; a false return
        /// only adds a blocking message first. If anything throws, the flags already read
        /// uninstall, but the result is not set and UpdateValueDone is not called, so the dialog
        /// stays open after the error message.
        /// </summary>
        private void BtnCommandUninstallExecute(object objs)
        {
            try
            {
                isContinueClicked = false;
                isUninstallClicked = true;
                if (Utility.Uninstall())
                {
                    this._dialogResult = true;
                    this.UpdateValueDone(this, new EventArgs());
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("No exe/per-user add-in found to uninstall");
                    this._dialogResult = true;
                    this.UpdateValueDone(this, new EventArgs());
                }
            }
            catch (Exception exp)
            {
                System.Windows.Forms.MessageBox.Show("Something went wrong while uinstall, please use Add/Remove to uninstall");
              
            }
        }

        private void ChkBoxCommandExecute(object objs)
        {

        }
        #endregion
    }
}
