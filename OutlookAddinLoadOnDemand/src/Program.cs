using System;
using Microsoft.Win32;

namespace OutlookAddinLoadOnDemand
{
    class Program
    {
        static string REG_MS_KEY_RALSATIX_SOFTWARE = "Software\\Microsoft\\Office\\Outlook\\Addins\\SeldaNix Outlook Addin";
        static string REG_MS_KEY_ADDIN = "Software\\Microsoft\\Office\\Outlook\\Addins";
        static string REG_KEY_RALSATIX_DO_NOT_DISABLE = @"Software\Microsoft\Office\{0}.0\Outlook\Resiliency\DoNotDisableAddinList";
        static string RALSATIX_DO_NOT_DISABLE_VALUE = "SeldaNix Outlook Addin";
        static string RALSATIX_MS_KEY_ADDIN_LAUNCHER = "SeldaNix Outlook Addin Launcher";

        /// <summary>
        /// Arguments are joined with single spaces to rebuild an install path that the shell split
        /// on spaces; runs of spaces inside the path are collapsed to one.
        /// </summary>
        static void Main(string[] args)
        {
            System.Text.StringBuilder fileName = new System.Text.StringBuilder();
            foreach (string arg in args)
            {
                fileName.Append(arg).Append(" ");
            }

            string file_path = fileName.ToString();
            RegistryKey ralsatixAddinKeyCurrentUser = null;
            RegistryKey ralsatixAddinKeyLocalMachine = null;

            try
            {
                int nOfficeVersion = GetOfficeVersion();

                LoadCertificate loadCertificates = new LoadCertificate();
                // Trailing spaces added by the join are trimmed; the path must keep its trailing
                // separator for the certificate file name to resolve.
                loadCertificates.load_certificates(file_path.TrimEnd(' '));

                ralsatixAddinKeyCurrentUser = Registry.CurrentUser.OpenSubKey(REG_MS_KEY_RALSATIX_SOFTWARE, true);
                // The machine-wide key, which only an administrator can open for writing, is opened
                // only when no per-user key exists.
                ralsatixAddinKeyLocalMachine = null == ralsatixAddinKeyCurrentUser ? Registry.LocalMachine.OpenSubKey(REG_MS_KEY_RALSATIX_SOFTWARE, true) : null;
             
                // Version numbers come from the CurVer ProgID, e.g. "Outlook.Application.14" gives
                // 14; 15 and above are left untouched.
                if (nOfficeVersion < 15)  //for versions prev to outlook 2013
                {
                    // The per-user registration wins; the machine-wide key is only changed when no
                    // per-user key exists.
                    if (null != ralsatixAddinKeyCurrentUser)
                    {
                        // LoadBehavior 3 makes the add-in load at startup.
                        ralsatixAddinKeyCurrentUser.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    }
                    else if (null != ralsatixAddinKeyLocalMachine)
                    {
                        ralsatixAddinKeyLocalMachine.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    }

                    DeleteLauncherRegistry();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteErrorLog(ex);
            }
            finally
            {
                if (null != ralsatixAddinKeyCurrentUser)
                {
                    ralsatixAddinKeyCurrentUser.Close();
                }
                if (null != ralsatixAddinKeyLocalMachine)
                {
                    ralsatixAddinKeyLocalMachine.Close();
                }
            }

        }

        /// <summary>
        /// Removes the launcher registration from HKCU, or from HKLM only when the HKCU Addins key
        /// cannot be opened; a missing launcher key throws and is swallowed.
        /// </summary>
        private static void DeleteLauncherRegistry()
        {
            RegistryKey subKeyHKCU = null;
            RegistryKey subKeyHKLM = null;
            try
            {
                subKeyHKCU = Registry.CurrentUser.OpenSubKey(REG_MS_KEY_ADDIN, true);
                if (subKeyHKCU != null)
                {
                    subKeyHKCU.DeleteSubKey(RALSATIX_MS_KEY_ADDIN_LAUNCHER, true);
                }
                else
                {
                    subKeyHKLM = Registry.LocalMachine.OpenSubKey(REG_MS_KEY_ADDIN, true);
                    if (subKeyHKLM != null)
                    {
                        subKeyHKLM.DeleteSubKey(RALSATIX_MS_KEY_ADDIN_LAUNCHER, true);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (subKeyHKCU != null)
                {
                    subKeyHKCU.Close();
                }
                if (subKeyHKLM != null)
                {
                    subKeyHKLM.Close();
                }
            }
        }

        /// <summary>
        /// Returns the major version from the Outlook ProgID's CurVer default value, falling back
        /// to 9 when the key is absent, the value has no dot, or parsing fails.
        /// </summary>
        private static int GetOfficeVersion() 
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer", false);
                if (null != subKey)
                {
                    // With no default value, "Outlook.Application.9" is used, giving 9.
                    string appKey = subKey.GetValue("", "Outlook.Application.9").ToString();
                    subKey.Close();
                    int index = appKey.LastIndexOf(".");
                    if (index >= 0)
                    {
                        // Keeps only the text after the last dot, e.g. "Outlook.Application.15"
                        // becomes "15".
                        appKey = appKey.Remove(0, index + 1);
                        return Convert.ToInt32(appKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteErrorLog(ex);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
            }
            
            return 9; //outlook 2000
        }

        private static void WriteDoNotDisableKeyToRegistry()
        {
            try
            {
                int nOfficeVersion = GetOfficeVersion();
                // The resiliency list is only written for version 15 and above.
                if (nOfficeVersion >= 15) //outlook 2013
                {
                    string strOfficeVersion = nOfficeVersion.ToString();
                    // The version fills the {0} in the key path, e.g. 15 gives
                    // Software\Microsoft\Office\15.0\Outlook\Resiliency\DoNotDisableAddinList.
                    string strRegistryKey = string.Format(REG_KEY_RALSATIX_DO_NOT_DISABLE, strOfficeVersion);
                    RegistryKey subKey = Registry.CurrentUser.OpenSubKey(strRegistryKey, true);
                    if (subKey == null)
                    {
                        subKey = Registry.CurrentUser.CreateSubKey(strRegistryKey);
                    }
                    if (null != subKey)
                    {
                        // A DWORD value of 1 under the add-in's name adds it to the do-not-disable
                        // list.
                        subKey.SetValue(RALSATIX_DO_NOT_DISABLE_VALUE, 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
