using Infrastructure.Model;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using Utils;

namespace CoreNew.SeldaNix
{
    public class SeldaNixAppLauncher : IAppLauncher
    {

        /// <summary>
        /// One Process object is kept per launcher. Every launch reuses its StartInfo.
        /// </summary>
        Process carmelProcess = new Process();
        static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// launch meeting through app src=Blue or src=Carmel
        /// app chosen on the basis of the installation of Blue and Carmel
        /// </summary>
        /// <returns>bool status</returns>
        public bool LaunchByApp(object[] args)
        {
            try
            {
                var token = (String)args[0];
                var userdetails = (UserInfo)args[2];
                var delegateToken = (String)args[3];
                var ld = new SecurePerimeterModel.LaunchData(token, userdetails);
                ld.meeting_id = args[1].ToString();
                ld.role_passcode = delegateToken;
                // Sets the display name only when a non-empty username exists.
                if (userdetails != null && !string.IsNullOrEmpty(userdetails.Username))
                {
                    ld.user_full_name = userdetails.Username;
                }

                var launchValue = GetLaunchData(ld);
                var carmelPath = Utility.GetLauncherPath("ralsatix");
                var bluePath = Utility.GetLauncherPath("bjnb");
                Logger.Info(Resources.LogUserInfo + (userdetails != null ? userdetails.EmailId : null) + " - " +
                                       Resources.LogAppLaunchValue + ld.meeting_id + " - " + Resources.LogAppPath + bluePath);
                // Blue is checked first, so it wins when both apps are installed. Returning false
                // tells the caller to open the browser.
                if (!string.IsNullOrEmpty(bluePath))
                {
                    Logger.Info("Launching using Blue");
                    StartLaunchProcess("bjnb", launchValue, bluePath);
                    return true;
                }
                if (!string.IsNullOrEmpty(carmelPath))
                {
                    Logger.Info("Blue Not Installed. Launching using Carmel");
                    StartLaunchProcess("ralsatix", launchValue, carmelPath);
                    return true;
                }
                Logger.Info("Blue & Carmel not installed. Launching using Browser");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcLaunchByApp, ex);
                return false;
            }
        }

        /// <summary>
        /// To start the app launch process
        /// </summary>
        /// <param name="protocol">name of the protocol</param>
        /// <param name="launchValue">encoded data to be launched</param>
        /// <param name="appPath">path of the launcher app</param>
        public void StartLaunchProcess(string protocol, string launchValue, string appPath)
        {
            var arguments = protocol + "://meeting/" + launchValue + "?ctxver=1.0.0";
            carmelProcess.StartInfo.Arguments = arguments;
            carmelProcess.StartInfo.FileName = appPath;
            carmelProcess.StartInfo.UseShellExecute = false;
            carmelProcess.Start();
            Logger.Info(Resources.LogArguments + protocol + " - " + Resources.LogProcessId + carmelProcess.Id);
        }

        /// <summary>
        /// get value that is to be launched
        /// </summary>
        /// <param name="ld">launch data</param>
        /// <returns>value by serialising the launch data and encoding it</returns>
        private string GetLaunchData(SecurePerimeterModel.LaunchData ld)
        {
            try
            {
                var meetingData = JsonConvert.SerializeObject(ld);
                return Base32Encoder.Encode(meetingData);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
