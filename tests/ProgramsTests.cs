using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The three installer programs, run as users run them: the built exe under Mono as a child process.
    /// </summary>
    public class ProgramsTests
    {
        const string AddinKey = @"Software\Microsoft\Office\Outlook\Addins\SeldaNix Outlook Addin";
        const string LauncherKey = @"Software\Microsoft\Office\Outlook\Addins\SeldaNix Outlook Addin Launcher";

        /// <summary>Starts a program built beside this test run under Mono and gives its exit code.</summary>
        internal static int Run(string folder, string exe, string args = "", Action<ProcessStartInfo> setUp = null)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // For a run from bin/Debug/net48 this gives "Debug", so each program is taken from its
            // own bin/Debug/net48.
            string configuration = new DirectoryInfo(bin).Parent.Name;
            string root = bin;
            while (!File.Exists(Path.Combine(root, "BackEnd.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(root, folder, "bin", configuration, "net48", exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Lets Mono map backslashes and letter case in the programs' paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            setUp?.Invoke(info);
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                return process.ExitCode;
            }
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "programs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void PelriRel_DeletesConfigFilesAndInstallState_LeavesOthers()
        {
            string home = NewFolder();
            try
            {
                string config = Path.Combine(home, "SeldaNix", "Outlook Addin", "config");
                Directory.CreateDirectory(config);
                // These names and the InstallState file must be deleted, while skinny2.pfx must
                // stay.
                string[] deleted = { "RALSATIXSettings.settings", "RALSATIXSettings_temp.settings", "DelegatedFolderList.txt", "UserLoginInfo.txt" };
                foreach (string name in deleted) File.WriteAllText(Path.Combine(config, name), "x");
                string state = Path.Combine(home, "SeldaNix", "Outlook Addin", "AddinInstallerOverrideClass.InstallState");
                File.WriteAllText(state, "x");
                string other = Path.Combine(config, "skinny2.pfx");
                File.WriteAllText(other, "x");

                // Mono takes ApplicationData from XDG_CONFIG_HOME, so the program works inside the
                // temp folder.
                Assert.Equal(0, Run("PelriRel", "PelriRel.exe", "", i => i.EnvironmentVariables["XDG_CONFIG_HOME"] = home));

                foreach (string name in deleted) Assert.False(File.Exists(Path.Combine(config, name)), name);
                Assert.False(File.Exists(state));
                Assert.True(File.Exists(other));
            }
            finally { Directory.Delete(home, true); }
        }

        [Fact]
        public void IxraFen_WithoutPerMachineRegistration_EndsQuietly()
        {
            // With no per-machine key the program has nothing to do and must still exit with 0.
            Registry.LocalMachine.DeleteSubKeyTree(AddinKey, false);
            Assert.Equal(0, Run("IxraFen", "IxraFen.exe"));
        }

        static void SetUpRegistry(string curVer, bool currentUser)
        {
            // CurVer names the Outlook version. Per-machine LoadBehavior always starts at 2 and
            // per-user only when asked; the launcher key is always created so that its removal
            // shows.
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer")) key.SetValue("", curVer);
            using (var key = Registry.LocalMachine.CreateSubKey(AddinKey)) key.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            if (currentUser)
                using (var key = Registry.CurrentUser.CreateSubKey(AddinKey)) key.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            Registry.CurrentUser.CreateSubKey(LauncherKey).Close();
        }

        static object LoadBehavior(RegistryKey hive)
        {
            using (var key = hive.OpenSubKey(AddinKey)) return key?.GetValue("LoadBehavior");
        }

        static bool LauncherRegistered()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(LauncherKey)) return key != null;
        }

        static void CleanRegistry()
        {
            Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application", false);
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(LauncherKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(AddinKey, false);
        }

        [Fact]
        public void LoadOnDemand_SetsLoadBehaviorBeforeOutlook2013_AndImportsCertificate()
        {
            string install = NewFolder();
            X509Certificate2 certificate = null;
            try
            {
                certificate = MakeCertificate(Path.Combine(install, "config"));

                // Before 15: HKCU's registration is set, HKLM's kept, the launcher removed.
                SetUpRegistry("Outlook.Application.14", true);
                Assert.Equal(0, Run("OutlookAddinLoadOnDemand", "OutlookAddinLoadOnDemand.exe", install + "/"));
                Assert.Equal(3, LoadBehavior(Registry.CurrentUser));
                Assert.Equal(2, LoadBehavior(Registry.LocalMachine));
                Assert.False(LauncherRegistered());

                // Before 15 without a per-user registration: HKLM's is set.
                SetUpRegistry("Outlook.Application.12", false);
                // The exit codes of these runs are not checked, only the registry.
                Run("OutlookAddinLoadOnDemand", "OutlookAddinLoadOnDemand.exe", install + "/");
                Assert.Equal(3, LoadBehavior(Registry.LocalMachine));

                // 15 and later: neither changes.
                SetUpRegistry("Outlook.Application.16", true);
                Run("OutlookAddinLoadOnDemand", "OutlookAddinLoadOnDemand.exe", install + "/");
                Assert.Equal(2, LoadBehavior(Registry.CurrentUser));
                Assert.Equal(2, LoadBehavior(Registry.LocalMachine));
                Assert.True(LauncherRegistered());

                // The store is opened read-write so the imported certificate can be removed again;
                // it must be present exactly once.
                var store = new X509Store(StoreName.TrustedPublisher);
                store.Open(OpenFlags.ReadWrite);
                try { Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false)); }
                finally { store.Remove(certificate); store.Close(); }
            }
            finally
            {
                // Runs however the test ends, so the next run finds none of these keys.
                CleanRegistry();
                Directory.Delete(install, true);
            }
        }

        /// <summary>Makes a self-signed skinny2.pfx with the password that LoadCertificate names.</summary>
        static X509Certificate2 MakeCertificate(string folder)
        {
            Directory.CreateDirectory(folder);
            string pfx = Path.Combine(folder, "skinny2.pfx");
            // -nodes leaves the key unencrypted so the next step reads it without a prompt; -days
            // 2 keeps the certificate short-lived.
            Shell("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=SeldaNixTest -days 2", folder);
            // SHA1 and 3DES keep the PKCS#12 file in the older format, which readers without the
            // newer algorithms can open.
            Shell("openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out skinny2.pfx -passout pass:PFX_PASSWORD_PLACEHOLDER -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", folder);
            return new X509Certificate2(pfx, "PFX_PASSWORD_PLACEHOLDER");
        }

        static void Shell(string file, string args, string folder)
        {
            var info = new ProcessStartInfo(file, args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            // Standard error is drained before waiting; a non-zero exit fails the test.
            using (var process = Process.Start(info)) { process.StandardError.ReadToEnd(); process.WaitForExit(); Assert.Equal(0, process.ExitCode); }
        }
    }
}
