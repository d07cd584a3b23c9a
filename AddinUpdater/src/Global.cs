/*
 * Shared locations: the add-in's own registry key, its Office add-in key and its uninstall key,
 * which UpdateRegistry and UpdateDisplayRegistry write, plus the install-parameters file that
 * StartUpgrade reads.
 */
using System;
namespace AddinUpdater
{
    //constant
    internal sealed class Global
    {
        public static string REG_KEY_RALSATIX_SOFTWARE = "Software\\SeldaNix\\Outlook Addin";
        public static string RALSATIX_UPDATER_PROCESS = "SeldaNix Outlook Addin Updater.exe";
        public static string REG_MS_KEY_RALSATIX_SOFTWARE = "Software\\Microsoft\\Office\\Outlook\\Addins\\SeldaNix Outlook Addin";
        public static string REG_WIN_KEY_RALSATIX_SOFTWARE = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Outlook Addin";
        public static string INSTALLPARAMPATH = AppDomain.CurrentDomain.BaseDirectory + "\\config\\install-params.txt";
    }
}
