/*
 * Deletes a fixed set of settings and login files from a per-user config folder under roaming
 * application data, then removes an installer state file from that folder's parent. Any exception
 * silently ends the cleanup, leaving later files in place.
 */
using System;
using System.IO;

namespace PelriRel
{
    class Utility
    {
        /// <summary>
        /// The trailing backslash lets file names be appended by plain concatenation.
        /// </summary>
        private static string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SeldaNix\\Outlook Addin\\config\\";
        static void Main(string[] args)
        {
            try
            {
                string AddinFolderPath;
                string[] FilesToDelete = { "RALSATIXSettings.settings", "RALSATIXSettings_temp.settings", "DelegatedFolderList.txt", "UserLoginInfo.txt" };
                foreach (string filename in FilesToDelete)
                {
                    if (System.IO.File.Exists(path + filename))
                    {
                        System.IO.File.Delete(path + filename);
                    }
                }
                // Normalizing the ".." step yields the parent folder, "...\Outlook Addin\", still
                // with a trailing separator.
                AddinFolderPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, @"..\"));
                if (System.IO.File.Exists(AddinFolderPath + "AddinInstallerOverrideClass.InstallState"))
                {
                    System.IO.File.Delete(AddinFolderPath + "AddinInstallerOverrideClass.InstallState");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
