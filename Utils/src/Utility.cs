using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;


namespace Utils
{
    /// <summary>
    /// This static class contains the general utility methods which are
    /// needed to run the application.
    /// </summary>
    public static class Utility
    {
        // application key with no anchor
        public static string REG_KEY_RALSATIX_SOFTWARE = "Software\\SeldaNix\\Outlook Addin";

        //Exchange key
        public static string REG_MS_KEY_RALSATIX_SOFTWARE = "Software\\Microsoft\\Office\\Outlook\\Addins\\SeldaNix Outlook Addin";

        /// <summary>
        /// This is generic method to de-serialize json string to a DataContract object.
        /// </summary>
        /// <typeparam name="T">Type of DataContract to be passed as input</typeparam>
        /// <param name="json">Object serialized into a string</param>
        /// <returns>Object of type T</returns>
        public static T Deserialize<T>(string json)
        {
            try
            {
                // The JSON is encoded as UTF-16 here, and DataContractJsonSerializer detects that
                // encoding from the bytes. Any parse or type failure is swallowed and default(T)
                // is returned, so callers cannot tell bad input from a null result.
                using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    // T needs a public parameterless constructor, and the instance only supplies
                    // its runtime type to the serializer. ReadObject returns a new object.
                    T instance = Activator.CreateInstance<T>();
                    return (T)new DataContractJsonSerializer(instance.GetType()).ReadObject(stream);
                }
            }
            catch (System.Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// This is a generic method to serialize a DataContract object into serialized string
        /// </summary>
        /// <typeparam name="T">Type of DataContract to be passed as input</typeparam>
        /// <param name="obj">Object of type DataContract</param>
        /// <returns>Serialized string</returns>
        public static string Serialize<T>(T obj)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // A null obj throws here, and the catch turns that into an empty string.
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                    serializer.WriteObject(stream, obj);
                    // The serializer writes UTF-8, and the bytes are decoded as UTF-8, so non-ASCII
                    // characters round-trip.
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This method helps in rounding up the DateTime extension to closest hour.
        /// </summary>
        /// <param name="date">DateTime to round up</param>
        /// <param name="duration">duration provided in hours</param>
        /// <returns>Rounded date value</returns>
        public static DateTime RoundUpHour(DateTime date, TimeSpan duration)
        {
            // Ceiling to a multiple of duration: adding duration minus one tick before the integer
            // divide pushes any partial interval up. With a one-hour span, 10:00:00 stays 10:00:00
            // and 10:00:01 becomes 11:00:00. A zero duration throws DivideByZeroException, and the
            // result keeps no Kind, so it comes back Unspecified.
            return new DateTime((duration.Ticks + date.Ticks - 1) / duration.Ticks * duration.Ticks);
        }

        /// <summary>
        /// This method converts the provided DateTime (time) variable to the Epoch
        /// format expected by the backend.
        /// </summary>
        /// <param name="time">DateTime variable</param>
        /// <returns>Number of milliseconds from Epoch</returns>
        public static long DateTimeToLong(this DateTime time)
        {
            try
            {
                // A value whose Kind is Unspecified is treated as local time by ToUniversalTime,
                // so callers must pass a local or UTC value to get the intended instant.
                DateTime utcTime = time.ToUniversalTime();
                // 621355968000000000 is the tick count of 1970-01-01 00:00 UTC, and dividing by
                // 10000 turns 100 ns ticks into milliseconds. For example 1970-01-01 00:00:01 UTC
                // gives 10000000 ticks past the epoch, which is 1000 ms. Times before the epoch
                // come out negative.
                return (utcTime.Ticks - 621355968000000000L)/10000;
            }
            catch (System.Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// This method returns a local timezone info. 
        /// This is generally used to return the time with the timezone for 
        /// the purpose of logging.
        /// </summary>
        /// <returns>The timezone of user machine</returns>
        public static TimeZoneInfo LogLocalTimeZone()
        {
            return TimeZoneInfo.Local;
        }

        /// <summary>
        /// This method returns the launcher XXL/blue path
        /// </summary>
        /// <returns>Launcher Path</returns>
        public static string ReturnLauncherPath_Internal_Refactor(string protocol)
        {
            string appPath = null;
            try
            {
                string commandKeyPath = protocol + @"\shell\open\command";
                using (RegistryKey appPathKey = Registry.ClassesRoot.OpenSubKey(commandKeyPath))
                {
                    if (appPathKey != null)
                    {
                        appPath = appPathKey.GetValue(null).ToString();
                        // The default value is a command line like "path" "%1". Removing the "%1"
                        // placeholder and then every quote leaves the bare executable path. A key
                        // without a default value throws on ToString, which the catch turns into null.
                        appPath = appPath.Replace("\"%1\"", string.Empty).Trim().Replace("\"", string.Empty);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return appPath;
        }

        /// <summary>
        /// This method allows us to retrieve launcher refactor registry path. If new verion doesn't exists, it redirects to older version.
        /// </summary>
        /// <returns>Path to one of the launchers.</returns>
        public static string GetLauncherPath_Refactor()
        {
            string result = null;
            try
            {
                string xxlPath = ReturnLauncherPath_Internal_Refactor("ralsatix");
                string bluePath = ReturnLauncherPath_Internal_Refactor("bjnb");
                // The bjnb handler takes priority over ralsatix, and null is returned when neither
                // is registered.
                result = !string.IsNullOrEmpty(bluePath) ? bluePath : (!string.IsNullOrEmpty(xxlPath) ? xxlPath : null);
            }
            catch (System.Exception)
            {
            }

            return result;
        }


        /// <summary>
        /// This method allows us to retrieve launcher registry path
        /// </summary>
        /// <returns>Path to the launcher</returns>
        public static string GetLauncherPath(string protocol)
        {
            string appPath = null;
            try
            {
                string commandKeyPath = protocol + @"\shell\open\command";
                using (RegistryKey appPathKey = Registry.ClassesRoot.OpenSubKey(commandKeyPath))
                {
                    if (appPathKey != null)
                    {
                        appPath = appPathKey.GetValue(null).ToString();
                        appPath = appPath.Replace("\"%1\"", string.Empty).Trim().Replace("\"", string.Empty);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return appPath;
        }

        // Detects whether it is perUser_o365 backend
        public static bool IsPerUser_O365Backend
        {
            get
            {
                // This creates a running Outlook Application over COM, and mapiSpace is never
                // read. The Outlook COM calls sit outside the try, so their exceptions reach the
                // caller.
                Application outlook = new Application();
                NameSpace mapiSpace = outlook.GetNamespace("MAPI");
                bool IsPerUser = false;
                RegistryKey ralsatixLocalKey = null;
                RegistryKey ralsatixLMKey = null;


                try
                {
                    // A machine-wide add-in registration under HKLM always means not per-user,
                    // even if the HKCU key also exists.
                    ralsatixLMKey = Registry.LocalMachine.OpenSubKey(REG_MS_KEY_RALSATIX_SOFTWARE);
                    ralsatixLocalKey = Registry.CurrentUser.OpenSubKey(REG_KEY_RALSATIX_SOFTWARE);
                    
                    // Detect whether userid enabled or not
                    if (ralsatixLMKey != null)
                    {
                        IsPerUser = false;
                    }
                    else if (ralsatixLocalKey != null)
                    {
                        // if user logged add-in at least once
                        if (ralsatixLocalKey.GetValue("Version") != null)
                            IsPerUser = true;
                    }

                    return IsPerUser;
                }
                catch (System.Exception)
                {
                    return false;
                }
                finally
                {
                    if (ralsatixLocalKey != null)
                    {
                        ralsatixLocalKey.Close();
                    }
                    if (ralsatixLMKey != null)
                    {
                        ralsatixLMKey.Close();
                    }
                }


            }
            // Assignments are accepted and ignored, and the value is always recomputed from the
            // registry.
            set
            { }
        }

        /// <summary>
        /// This method returns the path of the seldanix client.
        /// </summary>
        /// <returns>Path to the SeldaNix client</returns>
        public static string GetBluePath()
        {
            string appPath = null;
            try
            {
                string commandKeyPath = @"bjnb\shell\open\command";
                using (RegistryKey appPathKey = Registry.ClassesRoot.OpenSubKey(commandKeyPath))
                {
                    if (appPathKey != null)
                    {
                        appPath = appPathKey.GetValue(null).ToString();
                        appPath = appPath.Replace("\"%1\"", string.Empty).Trim().Replace("\"", string.Empty);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return appPath;
        }
        /// <summary>
        /// This method returns the path of the ralsatix app.
        /// </summary>
        /// <returns></returns>
        public static string GetAppPath()
        {
            string appPath = null;
            try
            {
                string commandKeyPath = @"ralsatix\shell\open\command";
                using (RegistryKey appPathKey = Registry.ClassesRoot.OpenSubKey(commandKeyPath))
                {
                    if (appPathKey != null)
                    {
                        appPath = appPathKey.GetValue(null).ToString();
                        appPath = appPath.Replace("\"%1\"", string.Empty).Trim().Replace("\"", string.Empty);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return appPath;
        }

        /// <summary>
        /// This property retrieves the Exchange Backend Version information
        /// using MAPI properties.
        /// </summary>
        /// <returns>Exchange version in use by the end user</returns>
        public static string BackendVersion
        {
            get
            {
                Application outlook = new Application();
                NameSpace mapiSpace = outlook.GetNamespace("MAPI");
                // This reads through a new Outlook Application on every access, and exceptions
                // from COM are not caught.
                return mapiSpace.ExchangeMailboxServerVersion;
            }
        }

        /// <summary>
        /// This property returns the Exchange mailbox server name
        /// </summary>
        /// <returns>Exchange mailbox server name</returns>
        public static string MBServerName
        {
            get
            {

                Application outlook = new Application();
                NameSpace mapiSpace = outlook.GetNamespace("MAPI");
                return mapiSpace.ExchangeMailboxServerName;
            }
        }

        /// <summary>
        /// This method returns the user name part of the provided
        /// name of the logged in user
        /// </summary>
        /// <param name="name">The username of the logged in user</param>
        /// <returns>The actual username without extensions</returns>
        public static string GetUser(this string name)
        {
            try
            {
                // Everything before the first '@' is returned, and a name without '@' comes back
                // unchanged. A null name throws inside the try, and the catch returns null.
                return name.Split('@')[0];
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// This method returns the
        /// MAC address of the system.
        /// </summary>
        /// <returns>String containing the MAC address</returns>
        public static string GetMACAddress()
        {
            string returnString = string.Empty;
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < nics.Count(); i++)
                {
                    // The loop stops at the first adapter whose physical address is non-empty.
                    // Adapter order comes from the OS, so the pick depends on it. If no adapter
                    // has an address the result is an empty string.
                    if (returnString == string.Empty)
                    {
                        returnString = nics[i].GetPhysicalAddress().ToString();
                        if (!string.IsNullOrEmpty(returnString))
                        {
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }

            return returnString;
        }

        /// <summary>
        /// This method retrieves the version of the Microsoft office
        /// installed on the system.
        /// </summary>
        /// <returns>Version in string</returns>
        public static int GetOfficeVersion()
        {
            RegistryKey versionKey = null;
            try
            {
                //Opens the registry key to fetch the Microsoft office version.
                versionKey = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer", false);
                if (versionKey != null)
                {
                    // CurVer holds a ProgID like "Outlook.Application.16", and the digits after
                    // the last dot are the major version. When the default value is missing the
                    // fallback text yields 9, the same as the return value when the key is missing
                    // or parsing fails.
                    string curVer = versionKey.GetValue("", "Outlook.Application.9").ToString();
                    // The key is closed here and then closed again in finally. Close is harmless
                    // on an already closed key.
                    versionKey.Close();
                    int index = curVer.LastIndexOf(".");
                    if (index >= 0)
                    {
                        curVer = curVer.Remove(0, index + 1);
                        return Convert.ToInt32(curVer);
                    }
                }

            }
            catch (System.Exception)
            {
            }

            finally
            {
                if (versionKey != null)
                {
                    versionKey.Close();
                }
            }
            return 9;
        }

        /// <summary>
        /// The method returns if the client is running as a Per User client or Per Machine client.
        /// The value is written at the time of the MSI installation by the installer.
        /// </summary>
        /// <returns>True if it is per user client, false if it is per machine client</returns>
        public static bool IsPerUser()
        {
            try
            {
                RegistryKey addinKey = Registry.CurrentUser.OpenSubKey("Software\\SeldaNix\\Outlook Addin");

                if (addinKey != null)
                {
                    string[] valueNames = addinKey.GetValueNames();

                    if (valueNames.Contains("IsPerUserBuild"))
                    {
                        // The value is matched as the exact string "True", so any other text or
                        // casing counts as false.
                        return addinKey.GetValue("IsPerUserBuild").ToString() == "True" ? true : false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The method returns if the client is installed as a Per Machine client.
        /// The value is written at the time of the MSI installation by the installer.
        /// </summary>
        /// <returns>True if it is per machine client, otherwise false</returns>
        public static bool isPerMachine()
        {
            try
            {

                RegistryKey perMachineKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SeldaNix\\Outlook Addin");

                if (perMachineKey != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// This method checks the IsPerUser property and accordingly
        /// returns the package type.
        /// </summary>
        /// <returns>Returns if the package type is PerUser or PerMachine or Exe</returns>
        public static string ReturnPackageType()
        {
            try
            {
                // A per-machine install is checked first and wins even if an HKCU per-user flag is
                // also set. "Exe" means neither marker was found.
                return isPerMachine() ? "PerMachine" : IsPerUser() ? "PerUser" : "Exe";
            }
            catch (System.Exception)
            {
                return "NA";
            }
        }

        /// <summary>
        /// This method returns the product version stored
        /// in the registry.
        /// </summary>
        /// <returns>The product version of the product stored in the
        /// Registry</returns>
        public static string ProductVersion()
        {
            try
            {
                RegistryKey addinKey = null;

                // The package type is compared against a resource string rather than the literal
                // "PerMachine", so the two values must stay identical or the HKCU branch is always
                // taken.
                if (ReturnPackageType().Equals(Resources.PerMachine))
                {
                    addinKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SeldaNix\\Outlook Addin");
                }
                else
                {
                    addinKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SeldaNix\\Outlook Addin");
                }

                string version = string.Empty;
                if (addinKey != null && addinKey.GetValue("version") != null)
                {
                    version = addinKey.GetValue("version").ToString();
                }
                else
                {
                    // A missing key or missing value falls back to this fixed text, which is also
                    // returned on any error.
                    version = "Version 4.0.000";
                }

                return version;
            }
            catch (System.Exception)
            {
                return "Version 4.0.000";
            }
        }

        /// <summary>
        /// This method uninstalls the client using the Registry property
        /// and returns a flag stating if the client is uninstalled or not.
        /// </summary>
        /// <returns>Boolean stating if the uninstall is complete or not.</returns>
        public static bool Uninstall()
        {
            string uninstallString = string.Empty;
            RegistryKey uninstallKey = null;
            bool isSuccess = false;
            // Only the per-user Uninstall entry under HKCU is consulted, and the key opened here
            // is closed before returning.
            uninstallKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Outlook Addin");
            if (uninstallKey != null && uninstallKey.GetValue("UninstallString") != null)
            {
                try
                {
                    uninstallString = uninstallKey.GetValue("UninstallString").ToString();
                    // All quotes are stripped before the msiexec check, so a quoted executable
                    // path still matches the prefix test.
                    uninstallString = uninstallString.Replace("\"", "");
                    string additionalParam = null;
                    string fileName = null;
                    if (uninstallString.ToLower().StartsWith("msiexec.exe"))
                    {
                        // The command is split on " /", so each switch becomes its own element
                        // without its slash, and the switches are joined again with their slashes.
                        var arrayString = uninstallString.Split(new string[] { " /" }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrayString.Count() > 1)
                        {
                            for (int i = 1; i < arrayString.Count(); i++)
                            {
                                additionalParam += (i > 1 ? " /" : "/") + arrayString[i];
                            }
                        }
                        fileName = arrayString[0];
                    }
                    // fileName is set only for msiexec commands, so any other uninstall command is
                    // never run and the result is false.
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        Process sysProcess = new Process();
                        sysProcess.StartInfo = new ProcessStartInfo();
                        sysProcess.StartInfo.FileName = fileName;
                        sysProcess.StartInfo.Arguments = additionalParam;
                        sysProcess.Start();
                        // This blocks until msiexec exits, and success means only that the process
                        // started and ended; its exit code is not checked.
                        sysProcess.WaitForExit();
                        sysProcess.Close();
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                catch (System.Exception)
                {
                    isSuccess = false;
                }
            }
            if (uninstallKey != null)
                uninstallKey.Close();
            return isSuccess;
        }

        /// <summary>
        /// This method calculates and returns the difference between a provided time 
        /// and the current time.
        /// </summary>
        /// <param name="dt">The variable we want to calculate the time difference against.</param>
        /// <returns>Timespan as a string</returns>
        public static string CalculateTimeSpan(this DateTime dt)
        {
            try
            {
                DateTime endTime = System.DateTime.Now;
                // The result is positive when dt is in the past. dt is compared against local Now,
                // so a UTC dt is skewed by the zone offset.
                TimeSpan ts = endTime.Subtract(dt);
                return ts.ToString();
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}
