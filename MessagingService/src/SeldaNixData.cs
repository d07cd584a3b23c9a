/*
 * Implements IDataService by mapping each SeldaNixDataType either to a modal WPF dialog or to
 * values held in the Configuration.Instance singleton, exchanging data as dictionaries keyed by
 * eKey with string values. GetData picks between stored values and GetDataDictionary, which shows
 * the shared mainWindow with a chosen view model through ShowDialog and packs the user's choices
 * as strings, with booleans written as "True" or "False". SetData goes the other way: it pushes
 * dictionary values into singleton view models or into Configuration.Instance, and it persists
 * some of them through the repository. The constructor loads the stored configuration, so the
 * stored-credential shortcuts in GetData depend on it having run. An upgrade progress window runs
 * on its own STA thread with its own dispatcher; UpgradeProgress starts it with UpgradeStart, and
 * a later UpgradeComplete or UpgradeFailed closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Data;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Win32;

using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Extension;
using Infrastructure.Model;
using Utils;
using MessagingService.Enum;
using Presentation;
using System.Windows.Forms;

namespace MessagingService
{
    public class SeldaNixData : IDataService
    {
        /// <summary>
        /// Shared host window for most dialogs. The Authentication and Security branches replace it
        /// with a fresh instance, and every dialog shown afterwards uses that newer instance.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Created on the progress thread and set back to null by CloseWindowSafe. It is also
        /// polled from the calling thread while CloseWindowSafe waits for the window to appear.
        /// </summary>
        private UpgradeProgressBar upgradeProgressBar;
        private IRepository repo;
        /// <summary>
        /// The STA thread hosting the progress window. It is kept so that CloseWindowSafe can wait
        /// on it and shut down its dispatcher.
        /// </summary>
        private Thread newWindowThread;
        private bool IsChanged { get; set; }
        /// <summary>
        /// Static, so every instance of this class writes through the same logger.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Raised with this instance as sender whenever the About or upgrade-notification view
        /// model raises its own SendLogs_Event. Those two view models are wired to it in the
        /// constructor.
        /// </summary>
        public event EventHandler SendLogs_Event;
        
        #region Public Methods

        /// <summary>
        /// Builds a WPF window, so it has to run on an STA thread. Any exception is logged and
        /// swallowed, so a failure skips the remaining steps, including the repository assignment,
        /// and the object is still returned.
        /// </summary>
        public SeldaNixData(IRepository _repo)
        {
            try
            {
                mainWindow = new MainWindow();
                // Both singletons forward through SendLogs_Instance. A second instance of this
                // class would subscribe again, and each raise would then reach both instances.
                AboutViewModel.Instance.SendLogs_Event += SendLogs_Instance;
                UpgradeNotifyModel.Instance.SendLogs_Event += SendLogs_Instance;
                repo = _repo;
                // Copies the stored configuration into the singleton. If the repository returns
                // null, UpdateConfiguration leaves the singleton unchanged.
                UpdateConfiguration(repo.Get<Configuration>());
            }
            catch(Exception e)
            {
                Logger.Error("Error occured while creating SeldaNix Data", e);
            }
        }

        /// <summary>
        /// Returns a dictionary whose keys depend on the type. It returns null when
        /// GetDataDictionary reports a cancelled dialog, and an empty dictionary for a type with no
        /// branch here. The userName argument is only forwarded for Authentication, Security and
        /// the upgrade and warning types.
        /// </summary>
        public Dictionary<eKey, string> GetData(SeldaNixDataType type, string userName = null)
        {
            try
            {
                Dictionary<eKey, string> data = new Dictionary<eKey, string>();
                // Most branches simply forward to GetDataDictionary. They are kept separate only
                // so that some types can pass userName and others cannot.
                if (type == SeldaNixDataType.OpenClientBJN)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.MeetingSettings)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.Authentication)
                {
                    // The sign-in dialog appears only when the user is flagged as changed or no
                    // user is stored. For example, after the constructor loads a non-empty stored
                    // user, IsUserChanged is false, so the stored user, password and token come
                    // back with no UI. Any of them may be null.
                    if (Configuration.Instance.IsUserChanged || Configuration.Instance.User==null)
                    {
                        data = GetDataDictionary(type, userName);
                    }
                    else
                    {
                        string uname = Configuration.Instance.User;

                        string password = Configuration.Instance.Password;
                        String token = Configuration.Instance.Token;

                        // Dictionary.Add is safe here because data is a fresh empty dictionary on
                        // this path.
                        data.Add(eKey.Username, uname);
                        data.Add(eKey.Password, password);
                        data.Add(eKey.Token, token);
                    }
                    
                }
                else if (type == SeldaNixDataType.Security)
                {
                    // Same rule as Authentication, but the stored path returns only the user name,
                    // and no password or token.
                    if (Configuration.Instance.IsUserChanged || Configuration.Instance.User == null)
                    {
                        data = GetDataDictionary(type, userName);
                    }
                    else
                    {
                        string uname = Configuration.Instance.User;
                        data.Add(eKey.Username, uname);
                    }
                }
                else if (type == SeldaNixDataType.SAML)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.MeetingType)
                {
                    // Answers without showing a dialog: "True" when the personal meeting is the
                    // default, otherwise "False".
                    data.Add(eKey.TypeOfMeeting, Configuration.Instance.IsPersonalMeeting.ToString());
                }
                else if (type == SeldaNixDataType.ScheduleMeetingSettings)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.About)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.O365Upgrade)
                {
                    data = GetDataDictionary(type);
                }
                else if(type == SeldaNixDataType.SendErrorReport)
                {
                    data = GetDataDictionary(type);
                }
                else if (type == SeldaNixDataType.MandatoryUpgrade || type == SeldaNixDataType.NonMandatoryUpgrade || type == SeldaNixDataType.UpgradeFailed || type == SeldaNixDataType.UpgradeSuccessful || type == SeldaNixDataType.MSIUpgrade || type == SeldaNixDataType.LargeMeeting || type == SeldaNixDataType.DelegateSchedule
                    || type == SeldaNixDataType.TwentyFiveParticipants)
                {
                    data = GetDataDictionary(type, userName);
                }
                return data;
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcSeldaNixGetData, e);
                // The exception is rethrown to the caller after logging, unlike SetData, which
                // turns failures into false.
                throw e;
            }
        }

        /// <summary>
        /// Only switches the WinForms cursor between wait and default. No progress window is
        /// involved; that window is driven by UpgradeProgress instead.
        /// </summary>
        public void Progress(bool show)
        {
            ShowProgressBar(show);
        }

        /// <summary>
        /// Returns true unless something in the chosen branch throws, in which case it logs and
        /// returns false. Types without a branch are accepted and ignored. UpdateSettings catches
        /// its own errors, so a bad option value there does not make this return false.
        /// </summary>
        public bool SetData(Dictionary<eKey, string> data, SeldaNixDataType type)
        {
            try
            {
                // Missing keys fall back to fixed defaults: schedule meeting enabled, and sales
                // modes and the personal meeting option disabled.
                if (type == SeldaNixDataType.MeetingSettings)
                {
                    if (data.ContainsKey(eKey.IsScheduleMeeting) == true)
                    {
                        AdvanceMeetingSettingViewModel.Instance.EnableScheduleMeeting = data.GetValue(eKey.IsScheduleMeeting);

                    }
                    else
                    {
                        // A missing IsScheduleMeeting key means scheduling stays enabled.
                        AdvanceMeetingSettingViewModel.Instance.EnableScheduleMeeting = true;
                    }
                    if (data.ContainsKey(eKey.IsEnableSalesMode))
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case and returns
                        // false for a null string. Any other text throws a FormatException, which
                        // makes SetData return false.
                        AdvanceMeetingSettingViewModel.Instance.IsEnableSalesMode = Convert.ToBoolean(data.GetValue(eKey.IsEnableSalesMode));
                    }
                    else
                    {
                        AdvanceMeetingSettingViewModel.Instance.IsEnableSalesMode = false;
                    }
                    if (data.ContainsKey(eKey.IsBrowserSalesMode))
                    {

                        AdvanceMeetingSettingViewModel.Instance.IsBrowserSalesMode = Convert.ToBoolean(data.GetValue(eKey.IsBrowserSalesMode));
                    }
                    else
                    {
                        AdvanceMeetingSettingViewModel.Instance.IsBrowserSalesMode = false;
                    }
                    if (data.ContainsKey(eKey.IsPersonalMeeting))
                    {
                        Configuration.Instance.IsPersonalMeeting = data.GetValue(eKey.IsPersonalMeeting);

                    }
                    if (data.ContainsKey(eKey.IsPersonalMeetingEnabled) == true)
                    {
                        AdvanceMeetingSettingViewModel.Instance.EnablePersonalMeeting = data.GetValue(eKey.IsPersonalMeetingEnabled);

                    }
                    else
                    {
                        AdvanceMeetingSettingViewModel.Instance.EnablePersonalMeeting = false;

                    }

                    // The one moderator flag is applied to both the personal and the new-meeting
                    // option sets.
                    if (data.ContainsKey(eKey.IsModeratorOptionEnabled))
                    {
                        AdvanceMeetingSettingViewModel.Instance.PersonalAdvanceMeetingSetting.IsModeratorOptionEnabled = data.GetValue(eKey.IsModeratorOptionEnabled);
                        AdvanceMeetingSettingViewModel.Instance.NewMeetingSetting.IsModeratorOptionEnabled = data.GetValue(eKey.IsModeratorOptionEnabled);
                    }
                    if (data.ContainsKey(eKey.MeetingPasscode))
                    {
                        // The indexer cannot throw KeyNotFoundException here because the key was
                        // checked just above.
                        AdvanceMeetingSettingViewModel.Instance.ModeratorPasscode = data[eKey.MeetingPasscode];

                    }

                    // With isdefault true, UpdateSettings targets AdvanceMeetingSettingViewModel:
                    // first the personal options from the Personal* keys, then the new-meeting
                    // options from the Meeting* keys.
                    UpdateSettings(data, true, true);
                    UpdateSettings(data, false, true);
                    // Runs after the optional IsPersonalMeeting update, so the view shows the
                    // value that was just stored.
                    AdvanceMeetingSettingViewModel.Instance.IsPersonalMeetingId = Configuration.Instance.IsPersonalMeeting;
                }
                else if (type == SeldaNixDataType.ScheduleMeetingSettings)
                {
                    // Mirrors the MeetingSettings branch but targets
                    // ScheduleMeetingSettingsViewModel and passes isdefault false to
                    // UpdateSettings. It has no sales-mode or passcode keys.
                    if (data.ContainsKey(eKey.IsScheduleMeeting))
                    {
                        ScheduleMeetingSettingsViewModel.Instance.EnableScheduleMeeting = data.GetValue(eKey.IsScheduleMeeting);
                    }
                    else
                    {
                        ScheduleMeetingSettingsViewModel.Instance.EnableScheduleMeeting = true;
                    }

                    if (data.ContainsKey(eKey.IsPersonalMeeting))
                    {
                        Configuration.Instance.IsPersonalMeeting = data.GetValue(eKey.IsPersonalMeeting);
                    }
                    if (data.ContainsKey(eKey.IsPersonalMeetingEnabled))
                    {
                        ScheduleMeetingSettingsViewModel.Instance.EnablePersonalMeeting = data.GetValue(eKey.IsPersonalMeetingEnabled);

                    }
                    else
                    {
                        ScheduleMeetingSettingsViewModel.Instance.EnablePersonalMeeting = false;

                    }
                    if (data.ContainsKey(eKey.IsModeratorOptionEnabled))
                    {
                        ScheduleMeetingSettingsViewModel.Instance.NewMeetingSettings.IsModeratorOptionEnabled = data.GetValue(eKey.IsModeratorOptionEnabled);
                        ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings.IsModeratorOptionEnabled = data.GetValue(eKey.IsModeratorOptionEnabled);
                    }

                    UpdateSettings(data, true, false);

                    UpdateSettings(data, false, false);

                    // TypeOfMeeting and ShowSettings are read without a ContainsKey check, unlike
                    // the optional keys above.
                    ScheduleMeetingSettingsViewModel.Instance.IsPersonalMeetingId = data.GetValue(eKey.TypeOfMeeting);
                    ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings.ShowSettings = data.GetValue(eKey.ShowSettings);
                    if (data.ContainsKey(eKey.OrganizerName))
                    {
                        // The organizer value passes through the GetUser extension before it is
                        // placed in the sentence. Without an organizer, the view model's default
                        // text is restored, so text from an earlier call does not stay behind.
                        ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings.Text = string.Format("{0} personal room settings will be used during this meeting.", data[eKey.OrganizerName].GetUser());
                    }
                    else
                    {
                        ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings.Text = ScheduleMeetingSettingsViewModel.Instance.DefaultPersonalText;
                    }

                }
                else if (type == SeldaNixDataType.Security)
                {
                    // Only the SSO URL is used. It is stored on the static SecurityViewModel.Url
                    // and logged, and other keys are ignored.
                    if (data.ContainsKey(eKey.SSOMeetingUrl))
                    {
                        SecurityViewModel.Url = data[eKey.SSOMeetingUrl];
                        Logger.Info(string.Format(Resource.LogSAMLURL,data[eKey.SSOMeetingUrl].ToString()));
                    }
                }

                else if (type == SeldaNixDataType.LargeMeeting)
                {
                    // Under O365Continue, the dialog helpers carry the state of the "don't show
                    // again" checkbox. For example, {O365Continue: "True"} sets
                    // DontShow_MaxLimit_LargeMeeting to true and saves the configuration at once.
                    // An empty value counts as false.
                    if (data.ContainsKey(eKey.O365Continue))
                    {
                        Boolean isDontShow = false;
                        String dontShow = String.Empty;
                        // TryGetValue succeeds here because the key is present. Its result is only
                        // needed to fill dontShow.
                        data.TryGetValue(eKey.O365Continue, out dontShow);
                        if (!String.IsNullOrEmpty(dontShow))
                        {
                            isDontShow = Convert.ToBoolean(dontShow);
                        }
                        Configuration.Instance.DontShow_MaxLimit_LargeMeeting = isDontShow;
                        repo.Save(Configuration.Instance);
                    }
                }

                else if (type == SeldaNixDataType.O365Upgrade)
                {
                    if (data.ContainsKey(eKey.O365Continue))
                    {
                        Boolean isDontShow = false;
                        String dontShow = String.Empty;
                        data.TryGetValue(eKey.O365Continue, out dontShow);
                        if (!String.IsNullOrEmpty(dontShow))
                        {
                            isDontShow = Convert.ToBoolean(dontShow);
                        }
                        Configuration.Instance.DontShow_O365_Upgrade = isDontShow;
                        repo.Save(Configuration.Instance);
                    }
                }
                else if (type == SeldaNixDataType.TwentyFiveParticipants)
                {
                    if (data.ContainsKey(eKey.O365Continue))
                    {
                        Boolean isDontShow = false;
                        String dontShow = String.Empty;
                        data.TryGetValue(eKey.O365Continue, out dontShow);
                        if (!String.IsNullOrEmpty(dontShow))
                        {
                            isDontShow = Convert.ToBoolean(dontShow);
                        }
                        Configuration.Instance.DontShow_Warning_LargeMeeting = isDontShow;
                        repo.Save(Configuration.Instance);
                    }
                }
                else if (type == SeldaNixDataType.DelegateSchedule)
                {
                    if (data.ContainsKey(eKey.O365Continue))
                    {
                        Boolean isDontShow = false;
                        String dontShow = String.Empty;
                        data.TryGetValue(eKey.O365Continue, out dontShow);
                        if (!String.IsNullOrEmpty(dontShow))
                        {
                            isDontShow = Convert.ToBoolean(dontShow);
                        }
                        Configuration.Instance.DontShow_DelegateSchedule = isDontShow;
                        repo.Save(Configuration.Instance);
                    }
                }
                // Reached by every type that got through its branch, including types with no
                // branch at all.
                return true;
            }
            catch (Exception e)
            {
                // The stack trace is formatted into the message, and the exception is also passed
                // to the logger.
                Logger.Error(string.Format(Resource.LogExcSetValnetiaData, e.StackTrace), e);
                return false;
            }
        }

        /// <summary>
        /// Reads the default value of the HKEY_CLASSES_ROOT key bjn\shell\open\command, removes the
        /// quoted %1 argument placeholder, trims, and strips the remaining quotes. For example,
        /// "C:\Dir\app.exe" "%1" becomes C:\Dir\app.exe. It returns null when the key is absent or
        /// when any step throws, for instance when the key has no default value and GetValue
        /// returns null.
        /// </summary>
        public static string GetAppPath()
        {
            string appPath = null;
            try
            {
                string path = @"bjn\shell\open\command";
                Logger.Info(string.Format(Resource.LogBjnRegistryPath, path));

                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        appPath = key.GetValue(null).ToString();
                        appPath = appPath.Replace("\"%1\"", string.Empty).Trim();
                        appPath = appPath.Replace("\"", string.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcGetAppPath, e);
            }
            return appPath;
        }

        /// <summary>
        /// A normal failure shows a WPF error box with only an OK button. When isMaxAttempt is
        /// true, a WinForms Yes/No box appears instead, and choosing Yes opens a fixed web page
        /// through Process.Start.
        /// </summary>
        public void AuthenticationFail(string text, bool isMaxAttempt = false)
        {
            if (isMaxAttempt == false)
            {
              System.Windows.MessageBox.Show(text, "SeldaNix", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (isMaxAttempt == true)
            {
               if( System.Windows.Forms.MessageBox.Show(text, "SeldaNix", MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
              {
                  
                  Process.Start("https://meetings.example/forgot_password");
              }
            }
        }

        /// <summary>
        /// UpgradeStart starts the progress window on a new thread. UpgradeComplete or
        /// UpgradeFailed close it, and any other type is ignored. Errors are logged and rethrown
        /// with throw;, which keeps the original stack trace.
        /// </summary>
        public void UpgradeProgress(SeldaNixDataType type)
        {
            try
            {
                if (type == SeldaNixDataType.UpgradeStart)
                {
                    Logger.Info(type.ToString());
                    // Each UpgradeStart creates a new thread and overwrites newWindowThread.
                    // CloseWindowSafe only knows about the most recent thread.
                    newWindowThread = new Thread(new ThreadStart(this.UpgradeThreadStartPoint));
                    // WPF windows need an STA thread, so the apartment is set before Start.
                    newWindowThread.SetApartmentState(ApartmentState.STA);
                    // As a background thread, it does not keep the process alive while its
                    // dispatcher loop is still running.
                    newWindowThread.IsBackground = true;
                    newWindowThread.Start();
                }
                else if (type == SeldaNixDataType.UpgradeComplete || type == SeldaNixDataType.UpgradeFailed)
                {
                    Logger.Info(type.ToString());
                    CloseWindowSafe(upgradeProgressBar);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format(Resource.LogExcUpgradeProcess, e.StackTrace), e);
                throw;
            }
        }
    
        /// <summary>
        /// Runs on the progress thread. Because the window is created there, its Dispatcher belongs
        /// to this thread, which is what CloseWindowSafe's CheckAccess and Invoke rely on. An
        /// existing window is reused only if CloseWindowSafe has not yet reset the field.
        /// </summary>
        private void UpgradeThreadStartPoint()
        {
            try
            {
                if (upgradeProgressBar == null)
                {
                    upgradeProgressBar = new UpgradeProgressBar();
                }
                upgradeProgressBar.Show();
                // Blocks this thread and pumps its messages until the dispatcher is shut down,
                // which CloseWindowSafe does through InvokeShutdown.
                System.Windows.Threading.Dispatcher.Run();
            }
            catch (Exception)
            {
                // If showing or pumping fails, the window is closed and its dispatcher is stopped,
                // so the thread can end.
                upgradeProgressBar.Close();
                upgradeProgressBar.Dispatcher.InvokeShutdown();
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Closes the progress window from any thread and stops its dispatcher so the STA thread
        /// can exit. Works on the upgradeProgressBar field; the parameter is not read.
        /// </summary>
        private void CloseWindowSafe(Window w)
        {
            try
            {
                // A completion that comes before the progress thread has created the window waits
                // for it, so that window is closed too.
                while (upgradeProgressBar == null && newWindowThread != null && newWindowThread.IsAlive) { Thread.Sleep(10); }
                if (upgradeProgressBar != null)
                {
                    // CheckAccess is true only when the caller is already on the progress thread.
                    // Otherwise Close is marshalled with Invoke, which waits until the window has
                    // closed.
                    if (upgradeProgressBar.Dispatcher.CheckAccess())
                    {
                        upgradeProgressBar.Close();
                    }
                    else
                    {
                        upgradeProgressBar.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(upgradeProgressBar.Close));
                    }

                    if (newWindowThread != null)
                    {
                        // Shutting down the progress thread's dispatcher lets Dispatcher.Run
                        // return, which ends the thread.
                        System.Windows.Threading.Dispatcher.FromThread(newWindowThread).InvokeShutdown();
                    }
                    upgradeProgressBar.Dispatcher.InvokeShutdown();
                }
                // Cleared so that the next UpgradeStart builds a new window on its new thread.
                upgradeProgressBar = null;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured while closing progress bar", e);
            }
        }

        /// <summary>
        /// Shows the dialog that matches the type and collects the results. It returns null when
        /// the user cancels a sign-in, security, SAML, settings or error-report dialog. The dialog
        /// helpers always return a dictionary. Types handled only through stored values, and the
        /// About dialog, return an empty or minimal dictionary.
        /// </summary>
        private Dictionary<eKey, string> GetDataDictionary(SeldaNixDataType type, string userName = null)
        {
            try
            {
                var data = new Dictionary<eKey, string>();
                if (type == SeldaNixDataType.OpenClientBJN)
                {
                    // The flag is "True" only when neither the ralsatix nor the bjnb launcher is
                    // registered, so callers read it as "launcher missing".
                    if (string.IsNullOrEmpty(Utility.GetLauncherPath("ralsatix")) && string.IsNullOrEmpty(Utility.GetLauncherPath("bjnb")))
                    {
                        // The stored value is the string "True" or "False", produced by
                        // bool.ToString.
                        data.Add(eKey.IsBJNLaucnherPath, (true).ToString());
                    }
                    else
                    {
                        data.Add(eKey.IsBJNLaucnherPath, (false).ToString());
                    }
                }
                else if (type == SeldaNixDataType.Authentication)
                {
                    // Sign-in uses a new MainWindow because a WPF window cannot be shown again
                    // once it has been closed; it also becomes the shared mainWindow.
                    mainWindow = new MainWindow();
                    // A new view model is created for each sign-in, so no earlier password stays
                    // in it.
                    var model = new AuthenticationViewModel();
                    model.UserName = userName;
                    // The stored lock state is handed to the view before it is shown.
                    model.IsAccountLocked = Configuration.Instance.IsAccountLocked;
                    mainWindow.ActiveViewData = model;
                    bool? res = mainWindow.ShowDialog();

                    // The "change user" path returns only an empty Username and clears the
                    // password. It also resets the flag, so the next sign-in dialog does not
                    // return early again.
                    if (model.IsUserChangeClicked)
                    {
                        userName = string.Empty;
                        model.SecurePassword = null;
                        data.Add(eKey.Username, userName);
                        model.IsUserChangeClicked = false;
                        return data;
                    }
                    // Treats a result without a value, a missing user name or an empty password as
                    // a cancel and returns null. The check uses the userName argument, and that
                    // argument, trimmed, is the name returned below.
                    if (!res.HasValue || string.IsNullOrEmpty(userName) || model.SecurePassword == null || model.SecurePassword.Length == 0)
                    {
                        userName = string.Empty;
                        model.SecurePassword = null;
                        return null;
                    }
                    // The SecureString is turned into a plain string only after the emptiness
                    // check, so it is never converted when empty or null.
                    string password = model.SecurePassword.ToUnsecureString();
                    data.Add(eKey.Username, userName.Trim());
                    data.Add(eKey.Password, password);
                }
                else if (type == SeldaNixDataType.Security)
                {
                    // Uses a fresh window just as Authentication does. The user name returned here
                    // is the one edited in the model, trimmed.
                    mainWindow = new MainWindow();
                    var model = new SecurityViewModel();
                    model.UserName = userName;

                    mainWindow.ActiveViewData = model;
                    var res = mainWindow.ShowDialog();
                    if (!res.HasValue)
                    {
                        model.UserName = null;
                        return null;
                    }

                    data.Add(eKey.Username, model.UserName.Trim());
                }
                else if (type == SeldaNixDataType.SAML)
                {
                    // SAML reuses the shared window and singleton model. A null doc_content after
                    // the dialog means no document was produced, and the method returns null.
                    var model = SAMLModel.Instance;
                    mainWindow.ActiveViewData = model;
                    var res = mainWindow.ShowDialog();

                    if (model.doc_content == null)
                    {
                        return null;
                    }
                    data.Add(eKey.SAMLDocContent, model.doc_content);
                    // Cleared after copying, so the next SAML request cannot return a stale
                    // document.
                    model.doc_content = null;

                }
                else if (type == SeldaNixDataType.MeetingSettings)
                {
                    var model = AdvanceMeetingSettingViewModel.Instance;

                    model.IsPersonalMeetingId = Configuration.Instance.IsPersonalMeeting;

                    var personal = AdvanceMeetingSettingViewModel.Instance.PersonalAdvanceMeetingSetting;
                    var newMeeting = AdvanceMeetingSettingViewModel.Instance.NewMeetingSetting;


                    mainWindow.ActiveViewData = model;
                    var res = mainWindow.ShowDialog();

                    // When the view reports Result false, it is set back to true before returning
                    // null, so the next showing starts from the accepted state.
                    if (!res.HasValue || !AdvanceMeetingSettingViewModel.Instance.Result)
                    {
                        AdvanceMeetingSettingViewModel.Instance.Result = true;
                        return null;
                    }
                    // Each option goes out as "True" or "False", under the same Personal* and
                    // Meeting* keys that UpdateOptions reads back.
                    data.Add(eKey.IsBrowserSalesMode, model.IsBrowserSalesMode.ToString());

                    data.Add(eKey.PersonalAddAttendeePasscode, personal.AddAttendeePasscode.ToString());
                    data.Add(eKey.PersonalDisallowChat, personal.DisallowChat.ToString());
                    data.Add(eKey.PersonalEncrypt, personal.Encrypt.ToString());
                    data.Add(eKey.PersonalAllowTelephoneParticipant, personal.AllowTelephoneParticipant.ToString());
                    data.Add(eKey.PersonalMeetingRecording, personal.MeetingRecording.ToString());
                    data.Add(eKey.PersonalModeratorLess, personal.ModeratorLess.ToString());
                    data.Add(eKey.PersonalMuteOnEntry, personal.MuteOnEntry.ToString());
                    data.Add(eKey.PersonalShowAllAttendeesInMeetingInvite, personal.ShowAllAttendeesInMeetingInvite.ToString());
                    data.Add(eKey.PersonalVideoBestFitWindow, personal.VideoBestFit.ToString());
                    data.Add(eKey.PersonalSilentEntry, personal.SilentEntry.ToString());

                    data.Add(eKey.MeetingAddAttendeePasscode, newMeeting.AddAttendeePasscode.ToString());
                    data.Add(eKey.MeetingDisallowChat, newMeeting.DisallowChat.ToString());
                    data.Add(eKey.MeetingEncrypt, newMeeting.Encrypt.ToString());
                    data.Add(eKey.MeetingAllowTelephoneParticipant, newMeeting.AllowTelephoneParticipant.ToString());
                    data.Add(eKey.MeetingMeetingRecording, newMeeting.MeetingRecording.ToString());
                    data.Add(eKey.MeetingModeratorLess, newMeeting.ModeratorLess.ToString());
                    data.Add(eKey.MeetingMuteOnEntry, newMeeting.MuteOnEntry.ToString());
                    data.Add(eKey.MeetingShowAllAttendeesInMeetingInvite, newMeeting.ShowAllAttendeesInMeetingInvite.ToString());
                    data.Add(eKey.MeetingVideoBestFitWindow, newMeeting.VideoBestFit.ToString());
                    data.Add(eKey.MeetingSilentEntry, newMeeting.SilentEntry.ToString());

                    // The moderator passcode is added as it is, with no conversion.
                    data.Add(eKey.MeetingPasscode, model.ModeratorPasscode);
                    // Logs only when the type actually changed. For example, stored false and
                    // chosen true logs "from One Time to Personal".
                    if (Configuration.Instance.IsPersonalMeeting != model.IsPersonalMeetingId)
                    {
                        Logger.Info(String.Format("User has switched the default meeting settings from {0} to {1}", (!model.IsPersonalMeetingId) ? "Personal" : "One Time", (model.IsPersonalMeetingId) ? "Personal" : "One Time"));
                    }
                    Configuration.Instance.IsPersonalMeeting = model.IsPersonalMeetingId;


                    // Only this settings branch persists the configuration. The scheduled-meeting
                    // branch below returns its choices without saving them.
                    repo.Save(Configuration.Instance);
                }
                else if (type == SeldaNixDataType.MeetingType)
                {
                    data.Add(eKey.TypeOfMeeting, Configuration.Instance.IsPersonalMeeting.ToString());
                }
                else if (type == SeldaNixDataType.ScheduleMeetingSettings)
                {
                    // Builds the same twenty option keys from ScheduleMeetingSettingsViewModel,
                    // plus TypeOfMeeting taken from that view model rather than from the
                    // configuration.
                    var personal = ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings;
                    var newMeeting = ScheduleMeetingSettingsViewModel.Instance.NewMeetingSettings;

                    mainWindow.ActiveViewData = ScheduleMeetingSettingsViewModel.Instance;
                    var res = mainWindow.ShowDialog();

                    // Same cancel rule as MeetingSettings: Result is reset to true, and null is
                    // returned.
                    if (!res.HasValue || !ScheduleMeetingSettingsViewModel.Instance.Result)
                    {
                        ScheduleMeetingSettingsViewModel.Instance.Result = true;
                        return null;
                    }

                    data.Add(eKey.PersonalAddAttendeePasscode, personal.AddAttendeePasscode.ToString());
                    data.Add(eKey.PersonalDisallowChat, personal.DisallowChat.ToString());
                    data.Add(eKey.PersonalEncrypt, personal.Encrypt.ToString());
                    data.Add(eKey.PersonalAllowTelephoneParticipant, personal.AllowTelephoneParticipant.ToString());
                    data.Add(eKey.PersonalMeetingRecording, personal.MeetingRecording.ToString());
                    data.Add(eKey.PersonalModeratorLess, personal.ModeratorLess.ToString());
                    data.Add(eKey.PersonalMuteOnEntry, personal.MuteOnEntry.ToString());
                    data.Add(eKey.PersonalShowAllAttendeesInMeetingInvite, personal.ShowAllAttendeesInMeetingInvite.ToString());
                    data.Add(eKey.PersonalVideoBestFitWindow, personal.VideoBestFit.ToString());
                    data.Add(eKey.PersonalSilentEntry, personal.SilentEntry.ToString());

                    data.Add(eKey.MeetingAddAttendeePasscode, newMeeting.AddAttendeePasscode.ToString());
                    data.Add(eKey.MeetingDisallowChat, newMeeting.DisallowChat.ToString());
                    data.Add(eKey.MeetingEncrypt, newMeeting.Encrypt.ToString());
                    data.Add(eKey.MeetingAllowTelephoneParticipant, newMeeting.AllowTelephoneParticipant.ToString());
                    data.Add(eKey.MeetingMeetingRecording, newMeeting.MeetingRecording.ToString());
                    data.Add(eKey.MeetingModeratorLess, newMeeting.ModeratorLess.ToString());
                    data.Add(eKey.MeetingMuteOnEntry, newMeeting.MuteOnEntry.ToString());
                    data.Add(eKey.MeetingShowAllAttendeesInMeetingInvite, newMeeting.ShowAllAttendeesInMeetingInvite.ToString());
                    data.Add(eKey.MeetingVideoBestFitWindow, newMeeting.VideoBestFit.ToString());
                    data.Add(eKey.MeetingSilentEntry, newMeeting.SilentEntry.ToString());

                    data.Add(eKey.TypeOfMeeting, ScheduleMeetingSettingsViewModel.Instance.IsPersonalMeetingId.ToString());
                }
                else if (type == SeldaNixDataType.About)
                {
                    // Shows the About view and returns an empty dictionary whatever the outcome.
                    mainWindow.ActiveViewData = AboutViewModel.Instance;
                    mainWindow.ShowDialog();
                }
                else if (type == SeldaNixDataType.O365Upgrade)
                {
                    // The visibility of the checkbox and the uninstall option comes from the
                    // loaded configuration before the dialog opens.
                    UpgradeNotifyModel.Instance.CheckBoxUpgradeVisibility = Configuration.Instance.O365Continue;
                    UpgradeNotifyModel.Instance.UninstallVisibility = Configuration.Instance.O365Uninstall;
                    var view = UpgradeNotifyModel.Instance;
                    // Passes Send priority so that the dialog is dispatched ahead of pending
                    // lower-priority work.
                    return GetO365UpgradeData(data, view, DispatcherPriority.Send);
                }
                else if (type == SeldaNixDataType.SendErrorReport)
                {
                    // Error-report fields are cleared on both the cancel path and the accept path,
                    // so the singleton view opens empty next time.
                    var view = SendErrorReportViewModel.Instance;
                    mainWindow.ActiveViewData = view;
                    var res = mainWindow.ShowDialog();

                    if (!res.HasValue)
                    {
                        view.Text = string.Empty;
                        view.Email = string.Empty;
                        view.ErrorText = string.Empty;
                        return null;
                    }
                    data.Add(eKey.ErrorText, view.Text);
                    data.Add(eKey.ErrorEmail, view.Email);
                    view.Text = string.Empty;
                    view.Email = string.Empty;
                    view.ErrorText = string.Empty;
                }
                else if (type == SeldaNixDataType.NonMandatoryUpgrade)
                {
                    // CommonDialogViewModel is a singleton, so properties set by one branch stay
                    // for later dialogs unless another branch overwrites them. CheckBoxVisibility,
                    // for example, is set only by MandatoryUpgrade (false) and DelegateSchedule
                    // (true).
                    CommonDialogViewModel.Instance.Message = Resource.NonMandatoryUpgradeMsg;
                    CommonDialogViewModel.Instance.Btn1Content = Resource.BtnUpgradeNow;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnUpgradeLater;
                    // Thickness takes left, top, right and bottom in that order. Only the left
                    // margin changes from branch to branch.
                    CommonDialogViewModel.Instance.Btn1Margin = new Thickness(215, 0, 10, 0);
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(0, 0, 0, 0);
                    CommonDialogViewModel.Instance.BtnVisibility = true;
                    var view = CommonDialogViewModel.Instance;
                    return GetCommonDialogData(data, view);
                }

                else if (type == SeldaNixDataType.MandatoryUpgrade)
                {
                    // Uses the same two buttons as the non-mandatory case but hides the checkbox
                    // explicitly.
                    CommonDialogViewModel.Instance.Message = Resource.MandatoryUpgradeMsg;
                    var view = CommonDialogViewModel.Instance;
                    CommonDialogViewModel.Instance.Btn1Content = Resource.BtnUpgradeNow;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnUpgradeLater;
                    CommonDialogViewModel.Instance.CheckBoxVisibility = false;
                    CommonDialogViewModel.Instance.BtnVisibility = true;
                    CommonDialogViewModel.Instance.Btn1Margin = new Thickness(240, 0, 10, 0);
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(0, 0, 0, 0);
                    return GetCommonDialogData(data, view);
                }

                else if (type == SeldaNixDataType.UpgradeSuccessful)
                {
                    // Reuses the two-button layout with restart captions.
                    CommonDialogViewModel.Instance.Message = Resource.UpgradeSuccessMsg;
                    CommonDialogViewModel.Instance.Btn1Content = Resource.BtnRestartNow;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnRestartLater;
                    CommonDialogViewModel.Instance.Btn1Margin = new Thickness(235, 0, 10, 0);
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(0, 0, 0, 0);
                    CommonDialogViewModel.Instance.BtnVisibility = true;
                    var view = CommonDialogViewModel.Instance;
                    return GetCommonDialogData(data, view);
                }
                else if (type == SeldaNixDataType.UpgradeFailed)
                {
                    // Single-button layouts set only Btn2Content and hide the first button through
                    // BtnVisibility false.
                    CommonDialogViewModel.Instance.Message = Resource.UpgradeFailed;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnOk;
                    CommonDialogViewModel.Instance.BtnVisibility = false;
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(340, 0, 10, 0);
                    var view = CommonDialogViewModel.Instance;
                    return GetCommonDialogData(data, view);
                }
                else if (type == SeldaNixDataType.MSIUpgrade)
                {
                    // Same single-button layout as UpgradeFailed, with the MSI notification text.
                    CommonDialogViewModel.Instance.Message = Resource.MsiUpgradeNotifictaion;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnOk;
                    CommonDialogViewModel.Instance.BtnVisibility = false;
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(340, 0, 10, 0);
                    var view = CommonDialogViewModel.Instance;
                    return GetCommonDialogData(data, view);
                }

                else if (type == SeldaNixDataType.TwentyFiveParticipants)
                {
                    // Uses its own singleton view model, so the settings made here do not affect
                    // CommonDialogViewModel.
                    MoreThanTwentyFiveParticipantsViewModel.Instance.Message = Resource.MoreThanTwentyFiveParticipant;
                    MoreThanTwentyFiveParticipantsViewModel.Instance.Btn1Content = Resource.BtnYesFeatures;
                    MoreThanTwentyFiveParticipantsViewModel.Instance.Btn2Content = Resource.BtnNoFeatures;
                    MoreThanTwentyFiveParticipantsViewModel.Instance.BtnVisibility = true;
                    MoreThanTwentyFiveParticipantsViewModel.Instance.CheckBoxVisibility = true;
                    MoreThanTwentyFiveParticipantsViewModel.Instance.Btn1Margin = new Thickness(60, 0, 10, 0);
                    MoreThanTwentyFiveParticipantsViewModel.Instance.ChkBxMargin = new Thickness(15, 0, 10, 0);
                    var view = MoreThanTwentyFiveParticipantsViewModel.Instance;
                    return GetMoreThanTwentyFiveParticipantsData(data, view, DispatcherPriority.Send);
                }
                else if (type == SeldaNixDataType.LargeMeeting)
                {
                    // The message embeds the configured hard limit on participants through
                    // string.Format.
                    LargeMeetingViewModel.Instance.Message = string.Format(Resource.MoreThanHundredParticipants, Configuration.Instance.maxParticipantsHardLimit);
                    LargeMeetingViewModel.Instance.Btn1Content = Resource.BtnOk;
                    LargeMeetingViewModel.Instance.BtnVisibility = true;
                    LargeMeetingViewModel.Instance.CheckBoxVisibility = true;
                    LargeMeetingViewModel.Instance.Btn1Margin = new Thickness(60, 0, 10, 0);
                    LargeMeetingViewModel.Instance.ChkBxMargin = new Thickness(15, 0, 10, 0);
                    var view = LargeMeetingViewModel.Instance;
                    return GetLargeMeetingData(data, view, DispatcherPriority.Send);
                }

                else if (type == SeldaNixDataType.DelegateSchedule)
                {
                    // The userName forwarded from GetData is put in front of the confirmation
                    // text, separated by two spaces.
                    CommonDialogViewModel.Instance.Message = userName + "  " + Resource.DelegatorMeetingConfirmation;
                    CommonDialogViewModel.Instance.Btn2Content = Resource.BtnOk;
                    CommonDialogViewModel.Instance.BtnVisibility = false;
                    CommonDialogViewModel.Instance.CheckBoxVisibility = true;
                    CommonDialogViewModel.Instance.ChkBxMargin = new Thickness(15, 0, 10, 0);
                    CommonDialogViewModel.Instance.Btn2Margin = new Thickness(80, 0, 0, 0);
                    var view = CommonDialogViewModel.Instance;
                    // Shows the checkbox, so the O365Continue value returned can later be stored
                    // by SetData as DontShow_DelegateSchedule.
                    return GetCommonDialogData(data, view, DispatcherPriority.Send);
                }
                // Reached by the branches that only fill data. The dialog helper branches return
                // earlier.
                return data;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format(Resource.LogExcGetDataDictionary, e.StackTrace), e);
                throw e;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the lambda on the window's thread and waits for it, so res is
        /// already set when it is checked below. It returns CommonDialogResult plus the checkbox
        /// state under O365Continue. For example, ticking the box and closing without a result
        /// gives {CommonDialogResult: "False", O365Continue: "True"}.
        /// </summary>
        private Dictionary<eKey,string> GetCommonDialogData(Dictionary<eKey,string> data, CommonDialogViewModel view, DispatcherPriority _priority = DispatcherPriority.Background)
        {
            bool? res = null;
            mainWindow.Dispatcher.Invoke(_priority, new Action(()=>
            {
                mainWindow.ActiveViewData = view;
                res = mainWindow.ShowDialog();
            }));

            // A result without a value forces DialogResult to false, so a closed dialog reads as
            // declined.
            if (!res.HasValue)
            {
                CommonDialogViewModel.Instance.DialogResult = false;
            }
            data.Add(eKey.CommonDialogResult, CommonDialogViewModel.Instance.DialogResult.ToString());
            data.Add(eKey.O365Continue, CommonDialogViewModel.Instance.IsChecked.ToString());
            // The checkbox is reset so that the singleton does not carry a tick into the next
            // dialog.
            CommonDialogViewModel.Instance.IsChecked = false;
            return data;
        }

        /// <summary>
        /// Same flow as GetCommonDialogData, but reads LargeMeetingViewModel, so its DialogResult
        /// and checkbox are kept separate from the common dialog.
        /// </summary>
        private Dictionary<eKey, string> GetLargeMeetingData(Dictionary<eKey, string> data, LargeMeetingViewModel view, DispatcherPriority _priority = DispatcherPriority.Background)
        {
            bool? res = null;
            mainWindow.Dispatcher.Invoke(_priority, new Action(() =>
            {
                mainWindow.ActiveViewData = view;
                res = mainWindow.ShowDialog();
            }));

            if (!res.HasValue)
            {
                LargeMeetingViewModel.Instance.DialogResult = false;
            }
            data.Add(eKey.CommonDialogResult, LargeMeetingViewModel.Instance.DialogResult.ToString());
            data.Add(eKey.O365Continue, LargeMeetingViewModel.Instance.IsChecked.ToString());
            LargeMeetingViewModel.Instance.IsChecked = false;
            return data;
        }

        /// <summary>
        /// Makes the window borderless with a 2-pixel border and clears the static click flags
        /// before showing, so only clicks made during this dialog are reported. Afterwards it
        /// returns five keys and stores the checkbox state through SetData.
        /// </summary>
        private Dictionary<eKey, string> GetO365UpgradeData(Dictionary<eKey, string> data, UpgradeNotifyModel view, DispatcherPriority _priority = DispatcherPriority.Background)
        {
            bool? res = null;
            mainWindow.WindowStyle = WindowStyle.None;
            UpgradeNotifyModel.isContinueClicked = false;
            UpgradeNotifyModel.isUninstallClicked = false;
            Presentation.UpgradeNotify.isGetO365Clicked = false;
            mainWindow.BorderThickness = new Thickness(2, 2, 2, 2);
            mainWindow.Dispatcher.Invoke(_priority, new Action(() =>
            {
                mainWindow.ActiveViewData = view;
                res = mainWindow.ShowDialog();
            }));
            // The style and border are restored because mainWindow is shared with the other dialogs.
            mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
            mainWindow.BorderThickness = new Thickness(0, 0, 0, 0);

            if (!res.HasValue)
            {
                Presentation.UpgradeNotifyModel.Instance.DialogResult = false;
                // isCancelled is set in both branches, so it always reflects the latest showing.
                UpgradeNotifyModel.isCancelled = true;
            }
            else
            {
                UpgradeNotifyModel.isCancelled = false;
            }
            // Click flags are static and are read after the dialog closes. DialogResult and
            // IsChecked come from the singleton instance.
            data.Add(eKey.CommonDialogResult, UpgradeNotifyModel.Instance.DialogResult.ToString());
            data.Add(eKey.O365ContinueClicked, UpgradeNotifyModel.isContinueClicked.ToString());
            data.Add(eKey.O365Continue, UpgradeNotifyModel.Instance.IsChecked.ToString());
            data.Add(eKey.Get_O365ClickToRun_Clicked, UpgradeNotify.isGetO365Clicked.ToString());
            data.Add(eKey.O365UninstallClicked, UpgradeNotifyModel.isUninstallClicked.ToString());
            UpgradeNotifyModel.Instance.IsChecked = false;

            // Saves the checkbox as DontShow_O365_Upgrade and persists the configuration. Its
            // boolean result is not used.
            SetData(data, SeldaNixDataType.O365Upgrade);
            return data;
        }

        /// <summary>
        /// Same flow as GetCommonDialogData, but for the participant-count warning and its own
        /// singleton view model.
        /// </summary>
        private Dictionary<eKey, string> GetMoreThanTwentyFiveParticipantsData(Dictionary<eKey, string> data, MoreThanTwentyFiveParticipantsViewModel view, DispatcherPriority _priority = DispatcherPriority.Background)
        {
            bool? res = null;
            mainWindow.Dispatcher.Invoke(_priority, new Action(() =>
            {
                mainWindow.ActiveViewData = view;
                res = mainWindow.ShowDialog();
            }));

            if (!res.HasValue)
            {
                MoreThanTwentyFiveParticipantsViewModel.Instance.DialogResult = false;
            }
            data.Add(eKey.CommonDialogResult, MoreThanTwentyFiveParticipantsViewModel.Instance.DialogResult.ToString());
            data.Add(eKey.O365Continue, MoreThanTwentyFiveParticipantsViewModel.Instance.IsChecked.ToString());
            MoreThanTwentyFiveParticipantsViewModel.Instance.IsChecked = false;
            return data;
        }

        /// <summary>
        /// Forwards with this instance as sender and a new EventArgs. Nothing is raised when no
        /// handler is attached.
        /// </summary>
        private void SendLogs_Instance(object sender, EventArgs e)
        {
            if (SendLogs_Event != null)
            {
                SendLogs_Event(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the WinForms Cursor.Current. Exceptions are logged and not passed on, so Progress
        /// never throws.
        /// </summary>
        private void ShowProgressBar(bool show)
        {
            try
            {
                if (show)
                {
                    Cursor.Current = Cursors.WaitCursor;
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                }
            }

            catch (Exception e)
            {
                Logger.Error(Resource.LogExcShowProgressBar, e);
            }
        }

        /// <summary>
        /// Copies the stored fields into the singleton one by one. A null config changes nothing,
        /// and errors are logged and swallowed, as in the constructor.
        /// </summary>
        private void UpdateConfiguration(Configuration newConfig)
        {
            try
            {
                if (newConfig != null)
                {
                    Logger.Info(string.Format(Resource.LogUpdateConfig, newConfig.User));
                    Configuration.Instance.User = newConfig.User;
                    // Only a non-empty stored user clears IsUserChanged. An empty or null user
                    // leaves the flag as it was, so GetData will still show the sign-in dialog.
                    if (!string.IsNullOrEmpty(Configuration.Instance.User))
                    {
                        Configuration.Instance.IsUserChanged = false;
                    }

                    Configuration.Instance.Password = newConfig.Password;

                    Configuration.Instance.Token=newConfig.Token;

                    Configuration.Instance.RememberPreference = newConfig.RememberPreference;

                    Configuration.Instance.EndPointPreference = newConfig.EndPointPreference;
                   
                    Configuration.Instance.IsPersonalMeeting = newConfig.IsPersonalMeeting;
                    Configuration.Instance.RefreshToken=newConfig.RefreshToken;
                    Configuration.Instance.LoggedIn=newConfig.LoggedIn;
                    Configuration.Instance.UserId=newConfig.UserId;
                    Configuration.Instance.EnterpriseId=newConfig.EnterpriseId;
                    Configuration.Instance.EnterpriseName=newConfig.EnterpriseName;


                    Configuration.Instance.hasTokenChanged = newConfig.hasTokenChanged;
                    Configuration.Instance.DontShow_MaxLimit_LargeMeeting = newConfig.DontShow_MaxLimit_LargeMeeting;
                    // Always reset to false, whatever value is stored, so the O365 upgrade notice
                    // is allowed again each time this class is constructed. SetData stores a new
                    // value later.
                    Configuration.Instance.DontShow_O365_Upgrade = false;
                    Configuration.Instance.O365UpgradePitch = newConfig.O365UpgradePitch;
                    Configuration.Instance.O365Uninstall = newConfig.O365Uninstall;
                    Configuration.Instance.O365Continue = newConfig.O365Continue;
                    Configuration.Instance.DontShow_Warning_LargeMeeting = newConfig.DontShow_Warning_LargeMeeting;
                    Configuration.Instance.DontShow_DelegateSchedule = newConfig.DontShow_DelegateSchedule;
                    Configuration.Instance.maxParticipantsHardLimit = newConfig.maxParticipantsHardLimit;
                }
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcUpdateConfig, e);
            }
        }

        /// <summary>
        /// isdefault chooses the view model, with true meaning AdvanceMeetingSettingViewModel and
        /// false meaning ScheduleMeetingSettingsViewModel. ispersonal chooses the personal or
        /// new-meeting option set and the key prefix. For example, (data, false, true) fills
        /// AdvanceMeetingSettingViewModel.NewMeetingSetting from the Meeting* keys. Errors are
        /// logged and swallowed, so SetData continues with its next step.
        /// </summary>
        private void UpdateSettings(Dictionary<eKey, string> data, bool ispersonal, bool isdefault)
        {
            try
            {
                if (isdefault)
                {
                    if (ispersonal)
                    {
                        var options = AdvanceMeetingSettingViewModel.Instance.PersonalAdvanceMeetingSetting;
                        // Only the personal default settings are logged. The other three targets
                        // update silently.
                        Logger.Info(string.Format(Resource.LogUpdateSetting, "Personal"));
                        UpdateOptions(options, data,ispersonal);
                    }
                    else
                    {
                        var options = AdvanceMeetingSettingViewModel.Instance.NewMeetingSetting;
                        UpdateOptions(options, data,ispersonal);
                    }
                }
                else
                {
                    if (ispersonal)
                    {
                        var options = ScheduleMeetingSettingsViewModel.Instance.PersonalMeetingSettings;
                        UpdateOptions(options, data,ispersonal);
                    }
                    else
                    {
                        var options = ScheduleMeetingSettingsViewModel.Instance.NewMeetingSettings;
                        UpdateOptions(options, data,ispersonal);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcUpdateSetting, e);
            }
        }

        /// <summary>
        /// Assigns ten options from either the Personal* or the Meeting* keys. These are the same
        /// keys GetDataDictionary writes, so a dictionary taken from a settings dialog can be
        /// applied back unchanged.
        /// </summary>
        private void UpdateOptions(AdvanceMeetingSettingOptionsViewModel options, Dictionary<eKey, string> data, bool ispersonal)
        {
            if (ispersonal)
            {
                options.AddAttendeePasscode = data.GetValue(eKey.PersonalAddAttendeePasscode);
                options.DisallowChat = data.GetValue(eKey.PersonalDisallowChat);
                options.Encrypt = data.GetValue(eKey.PersonalEncrypt);
                options.AllowTelephoneParticipant = data.GetValue(eKey.PersonalAllowTelephoneParticipant);
                options.MeetingRecording = data.GetValue(eKey.PersonalMeetingRecording);
                options.ModeratorLess = data.GetValue(eKey.PersonalModeratorLess);
                options.MuteOnEntry = data.GetValue(eKey.PersonalMuteOnEntry);
                options.ShowAllAttendeesInMeetingInvite = data.GetValue(eKey.PersonalShowAllAttendeesInMeetingInvite);
                options.VideoBestFit = data.GetValue(eKey.PersonalVideoBestFitWindow);
                options.SilentEntry = data.GetValue(eKey.PersonalSilentEntry);
            }
            else
            {

                // The new-meeting set reads the same ten options from the Meeting* keys.
                options.AddAttendeePasscode = data.GetValue(eKey.MeetingAddAttendeePasscode);
                options.DisallowChat = data.GetValue(eKey.MeetingDisallowChat);
                options.Encrypt = data.GetValue(eKey.MeetingEncrypt);
                options.AllowTelephoneParticipant = data.GetValue(eKey.MeetingAllowTelephoneParticipant);
                options.MeetingRecording = data.GetValue(eKey.MeetingMeetingRecording);
                options.ModeratorLess = data.GetValue(eKey.MeetingModeratorLess);
                options.MuteOnEntry = data.GetValue(eKey.MeetingMuteOnEntry);
                options.ShowAllAttendeesInMeetingInvite = data.GetValue(eKey.MeetingShowAllAttendeesInMeetingInvite);
                options.VideoBestFit = data.GetValue(eKey.MeetingVideoBestFitWindow);
                options.SilentEntry = data.GetValue(eKey.MeetingSilentEntry);
            }
        }
        
        #endregion Private Methods
    }
}
