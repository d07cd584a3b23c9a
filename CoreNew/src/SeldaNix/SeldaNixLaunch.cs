#region namespace

using Infrastructure.Model;
using MessagingService.Enum;
using MixPanelEventProcessor;
using Security.SeldaNix.OAuth;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Threading;

#endregion


namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Launch App Base on SeldaNix Meeting
    /// </summary>
    public class SeldaNixLaunch : ILaunch
    {
        #region Private
        /// <summary>
        /// reference to Browser Launch
        /// </summary>
        private static IBrowser BLaunch;

        /// <summary>
        /// App Launch Object
        /// </summary>
        private static IAppLauncher AppLaunch;

        /// <summary>
        /// Meeting Handler Object
        /// </summary>
        private static Security.IMeetingHandler _meetinghandler;

        /// <summary>
        /// DataRepository Object
        /// </summary>
        private static Infrastructure.SeldaNixRepository _datarepository;

        /// <summary>
        /// Logger object.
        /// </summary>
        private static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Data Service object.
        /// </summary>
        private static MessagingService.IDataService Data = null;

        /// <summary>
        /// Service For Authentication
        /// </summary>
        private Security.IAuthenticationService<OAuthResponse> serverAuthObj;

        /// <summary>
        /// lock object
        /// </summary>
        private static readonly object _syncobject = new object();
        #endregion

        #region public
        /// <summary>
        /// DataHolder for OAuthResponse
        /// </summary>
        public static OAuthResponse token { get; set; }

        /// <summary>
        /// boolean variable if flag is needed
        /// </summary>
        public static bool launch = true;

        /// <summary>
        /// Launch Operation Result
        /// </summary>
        public Infrastructure.Enums.OperationResult LaunchResult { get; set; }

        /// <summary>
        /// Launch Type
        /// </summary>
        public Enums.LauchType LaunchType { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="blaunch"></param>
        /// <param name="_aLaunch"></param>
        /// <param name="_data"></param>
        /// <param name="oAuthObj"></param>
        public SeldaNixLaunch(Security.IMeetingHandler handler, IBrowser blaunch, IAppLauncher _aLaunch, MessagingService.IDataService _data, Security.IAuthenticationService<OAuthResponse> oAuthObj)
        {
            // The constructor writes the injected services into static fields, so every
            // SeldaNixLaunch instance shares the services from the last one built; only
            // serverAuthObj is per instance.
            serverAuthObj = oAuthObj;
            _meetinghandler = handler;
            BLaunch = blaunch;
            AppLaunch = _aLaunch;
            Data = _data;
            _datarepository = new Infrastructure.SeldaNixRepository();

            // The user-changed flag is cleared only when a user is present; with no user it keeps
            // its old value.
            if (Configuration.Instance.User != null)
            {
                Configuration.Instance.IsUserChanged = false;
            }

        }

        /// <summary>
        /// default constructor
        /// </summary>
        public SeldaNixLaunch()
        {

        }
        #endregion

        #region Methods
        /// <summary>
        /// will response for launching meeting calling via browser or by App
        /// </summary>
        /// <param name="launchType"></param>
        /// <param name="mp_obj"></param>
        public Infrastructure.Enums.OperationResult LaunchMeeting(string launchType, MixPanelEventInfo mp_obj=null)
        {
            Logger.Info(Resources.LogLaunchApp);

            // The caller blocks on this event until the background work ends. The finally block in
            // the worker always sets it, so the wait returns even when the launch throws.
            ManualResetEvent _event = new ManualResetEvent(false);

            Boolean IsSuccess = false;

            // The result starts as Fail, so any early exit or exception inside the worker leaves
            // Fail unless the worker sets Success.
            LaunchResult = Infrastructure.Enums.OperationResult.Fail;

            try
            {
                if (Configuration.Instance.User != null)
                {
                    Configuration.Instance.IsUserChanged = false;
                }

                //Get User's Latest Access Token for API call
                token = serverAuthObj.GetUserLoginAccess();
                // A null token means no usable login; the method returns before any progress is
                // shown or any thread is started.
                if (token == null)
                {
                    return Infrastructure.Enums.OperationResult.LoginFailed;
                }

                Dictionary<Infrastructure.Enums.eKey, string> _data = Data.GetData(SeldaNixDataType.Launch, null);

                // A missing launch data set is also reported as LoginFailed, not as Fail.
                if (_data == null)
                {
                    return Infrastructure.Enums.OperationResult.LoginFailed;
                }


                // The account setting decides the route: "true" opens the browser and any other
                // value opens the app. Convert.ToBoolean throws on text that is not a boolean, and
                // the indexer throws when the key is absent. The outer catch turns both into Fail.
                if (Convert.ToBoolean(_data[Infrastructure.Enums.eKey.CanAttendViaWeb]))
                {
                    LaunchType = Enums.LauchType.Browser;
                }
                else
                {
                    LaunchType = Enums.LauchType.App;
                }


                Logger.Info(string.Format(Resources.LogMeetingStart, LaunchType));


                //Show progress while the meeting is launched in the background
                Data.Progress(true);

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((o, ea) =>
                {
                    try
                    {
                        Logger.Info(Resources.LogMeetingStartWithThread);

                        // The user is logged with the token masked as "****"; the real token is
                        // used only in the request URL itself.
                        Logger.Info(string.Format(Resources.LogMeetingWithUserDetails, token.Scope.User, "****"));
                        //Call SeldaNix API for connecting Meeting
                        SecurePerimeterModel.UserRoomSettings _responseObject = _meetinghandler.ServerHandler.Get<SecurePerimeterModel.UserRoomSettings>(string.Format(Resources.SeldaNixUserRoomSettingUrl, token.Scope.User, token.AccessToken));

                        Logger.Info("Method : Launch Meeting. API Call=> " + string.Format(Resources.SeldaNixUserRoomSettingUrl, token.Scope.User, "****"));

                        //callback function for parsing NumericMeetingId and ModeratorPasscode from UserRoomSettings API call
                        //Once Received Call the App Launch or Browser Launch base on LaunchType
                        Logger.Info(Resources.LogUserRoomSeeting);
                        // A name with '@' keeps only the part before the first '@'. For example,
                        // "ann@host" becomes "ann", while "ann" stays as it is.
                        string username =Configuration.Instance.UserFullName;
                        if (!string.IsNullOrEmpty(username))
                        {
                            username = username.Split('@').Length>1? username.Split('@')[0]:username;
                        }
                        var _apiUrl = Settings.SeldaNixApiUrl.Contains("api.") ? Settings.SeldaNixApiUrl.Replace("api.", "") : Settings.SeldaNixApiUrl.Replace("api-addin.", "");
                        // With a null room-settings response the code takes the app branch, where
                        // _responseObject.NumericId throws; the catch then records Fail.
                        if (_responseObject != null && LaunchType == Enums.LauchType.Browser)
                        {
                            IsSuccess = LaunchByBrowser(string.Format(_apiUrl+"/{0}/{1}/",
                                _responseObject.NumericId, _responseObject.ModeratorPasscode));
                        }
                        else
                        {
                            IsSuccess = AppLaunch.LaunchByApp(new object[] { token.AccessToken, _responseObject.NumericId, new UserInfo { Username = username}, null });
                        }

                        //If successfully Launched Meeting App then save Meeting details in Configuration DB
                        lock (_syncobject)
                        {
                            // The lock guards only this assignment. The catch block below and the
                            // caller's read of LaunchResult take no lock.
                            LaunchResult = IsSuccess
                            ? Infrastructure.Enums.OperationResult.Success
                            : Infrastructure.Enums.OperationResult.Fail;
                        }
                        // The static launch flag is set to false on failure and is never set back
                        // to true here, so one failure stays visible to later readers.
                        if(LaunchResult == Infrastructure.Enums.OperationResult.Fail)
                        {
                            launch = false;
                        }
                        if (mp_obj != null)
                        {
                            mp_obj.MeetingId=_responseObject.NumericId.ToString();
                        }

                        // The launch data and configuration are saved whether the launch succeeded
                        // or failed.
                        Data.SetData(_data, SeldaNixDataType.Launch);
                       
                        _datarepository.Save<Configuration>(Configuration.Instance);

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(Resources.LogExcLaunchMeeting, ex);
                        LaunchResult = Infrastructure.Enums.OperationResult.Fail;
                        launch = false;
                    }
                    finally
                    {
                        _event.Set();
                    }
                    return;
                });

                // Progress is stopped here and also after the wait below, so it ends on both
                // paths. The completed handler may run after this method has returned.
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((o, ea) =>
                        {
                            //Progress Bar will stop irrespective of status
                            Data.Progress(false);
                        });

                // The launch runs on a worker thread, but this method still waits for it, so the
                // call is synchronous for the caller.
                worker.RunWorkerAsync();
                //wait for Launch     
                _event.WaitOne();
                _event.Dispose();

                Data.Progress(false);
                return LaunchResult;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcLaunchMeeting, ex);
                return Infrastructure.Enums.OperationResult.Fail;
            }

        }

        /// <summary>
        /// Check whether if it user cancelled
        /// </summary>
        public bool IsCancel
        {
            get;
            set;
        }
        
        /// <summary>
        /// Launch App By Detail Paramaters
        /// </summary>
        /// <param name="meetingname"></param>
        /// <param name="meetingId"></param>
        /// <param name="participantCode"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public Infrastructure.Enums.OperationResult LaunchByApp(string meetingname, string meetingId, string participantCode, string userName)
        {
            Infrastructure.Enums.OperationResult _result = Infrastructure.Enums.OperationResult.Success;
            try
            {
                if (Configuration.Instance.User != null)
                {
                    Configuration.Instance.IsUserChanged = false;
                }
                // An empty participant code is passed to the app as null.
                if (string.IsNullOrEmpty(participantCode))
                {
                    participantCode = null;
                }

                // This path uses CheckValidToken and not GetUserLoginAccess. A missing token still
                // launches the app, with an empty access token.
                token = serverAuthObj.CheckValidToken(true);

                string _value = string.Empty;

                if (token != null && token.AccessToken != null)
                {
                    _value = token.AccessToken;
                }


                return AppLaunch.LaunchByApp(new object[] {_value, meetingId, new UserInfo() { Username = userName },
                participantCode})
                ? Infrastructure.Enums.OperationResult.Success : Infrastructure.Enums.OperationResult.Fail;
            }
            catch
            {
                // If the failure happened with no token, the result is InvalidToken; if a token
                // exists, it is Fail.
                if (token != null)
                {
                    _result = Infrastructure.Enums.OperationResult.Fail;
                }
                else
                {
                    _result = Infrastructure.Enums.OperationResult.InvalidToken;
                }
            }
            return _result;
        }
        
        /// <summary>
        /// Launch App By Browser
        /// </summary>
        /// <param name="meetingId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public Infrastructure.Enums.OperationResult LaunchByBrowser(string meetingId, string code)
        {
            try
            {
                // This builds the URL the same way as LaunchMeeting: the API host minus "api." or
                // "api-addin.", then meetingId and code as path segments with a trailing slash.
                var _apiUrl = Settings.SeldaNixApiUrl.Contains("api.") ? Settings.SeldaNixApiUrl.Replace("api.", "") : Settings.SeldaNixApiUrl.Replace("api-addin.","");
                string url = string.Format(_apiUrl + "/{0}/{1}/", meetingId, code);
               return LaunchByBrowser(url) ? Infrastructure.Enums.OperationResult.Success : Infrastructure.Enums.OperationResult.Fail;
            }
            catch
            {
                return Infrastructure.Enums.OperationResult.Fail;
            }
        }

        /// <summary>
        /// Internal method for launch by Browser
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool LaunchByBrowser(string url)
        {
            // With no browser launcher set, nothing is opened and this reports failure.
            return BLaunch != null && BLaunch.BrowserLaunch(url);
        }

        #endregion




    }
}
