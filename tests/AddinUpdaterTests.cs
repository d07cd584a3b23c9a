using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using AddinUpdater;
using CoreNew.SeldaNix;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure;
using Infrastructure.Model;
using Ionic.Zip;
using Microsoft.Win32;
using Security.SeldaNix.OAuth;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update job: VersionUpdater with SeldaNixVersionChecker, the version file, the package and
    /// the user's feature served from 127.0.0.1, the add-in's version in the (file-kept) registry.
    /// </summary>
    public class AddinUpdaterTests : IDisposable
    {
        const string AddinKey = @"Software\SeldaNix\Outlook Addin";
        const string MsKey = @"Software\Microsoft\Office\Outlook\Addins\SeldaNix Outlook Addin";
        const string VersionFile = "AddinUpdaterTests.version.json";
        const string Payload = "AddinUpdaterTests.payload.txt";
        readonly HttpListener listener = new HttpListener();
        // The updater joins its folder and file names as text; under xunit the base directory has no trailing separator.
        readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        string Installed => bin + Payload;
        string Backup => bin + "Backup\\";
        readonly string updates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "updates");
        string versionJson;
        bool featureOn = true;
        byte[] package;

        public AddinUpdaterTests()
        {
            string url = TestHelpers.Listen(listener, Serve);
            Settings.SeldaNixApiUrl = url + "/api";
            Settings.UpdaterUrl = url + "/updates";
            Settings.UpdaterFileName = VersionFile;
            Configuration.Instance.Token = Utility.Serialize(new OAuthResponse { AccessToken = "token", Scope = new Scope { User = "7" } });
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                // Only the updater's files and the user's update feature are served; any other path is 404.
                string path = context.Request.Url.AbsolutePath;
                byte[] body = path == "/updates/AddinUpdaterTests.package.zip" ? package
                    : path == "/updates/" + VersionFile ? Encoding.UTF8.GetBytes(versionJson)
                    : path == "/api/sp/user/7/feature/seldanix_os_blue_launcher/token" ? Encoding.UTF8.GetBytes(Utility.Serialize(new FeatureInfo { Available = featureOn }))
                    : null;
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static void SetInstalledVersion(string version)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey))
            {
                key.SetValue("Version", version);
                key.SetValue("IsPerUserBuild", "True");
            }
            using (var key = Registry.CurrentUser.CreateSubKey(MsKey)) key.SetValue("Version", version);
        }

        static string InstalledVersion()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AddinKey)) return (string)key.GetValue("Version");
        }

        static string Json(string min, string latest, bool incremental, bool rollback)
        {
            return Utility.Serialize(new VersionInfo { MinVersion = min, LatestVersion = latest, InstallerDownloadurl = "AddinUpdaterTests.package.zip", IsIncrementalUpgrade = incremental.ToString(), IsRollback = rollback.ToString() });
        }

        /// <summary>Checks, hands the answer to ProcessUpdate and waits for its thread to write the version and remove its download folder.</summary>
        void UpdateTo(VersionUpdater updater, string version)
        {
            var info = updater.CheckForUpdates();
            updater.ProcessUpdate(info._updateType, info);
            for (int i = 0; i < 200 && (InstalledVersion() != version || Directory.Exists(Path.Combine(updates, DateTime.Now.ToString("yyyyMMdd")))); i++) Thread.Sleep(50);
            Assert.Equal(version, InstalledVersion());
        }

        [Theory]
        [InlineData("1.0.0", false, false, true, UpdateType.Mandatory)]
        [InlineData("1.1.0", false, false, true, UpdateType.NonMandatory)]
        [InlineData("1.1.0", true, false, true, UpdateType.NonMandatoryIncremntal)]
        [InlineData("1.1.0", false, true, true, UpdateType.RollBack)]
        [InlineData("1.2.0", false, false, true, UpdateType.None)]
        [InlineData("1.0.0", false, false, false, UpdateType.None)]
        public void CheckForUpdates_DecidesFromRegistryVersionFileAndFeature(string installed, bool incremental, bool rollback, bool feature, UpdateType expected)
        {
            SetInstalledVersion(installed);
            versionJson = Json("1.0.0", "1.2.0", incremental, rollback);
            featureOn = feature;

            var info = new VersionUpdater(new SeldaNixVersionChecker(new SecurePerimeterRestApi())).CheckForUpdates();

            Assert.Equal(expected, info._updateType);
        }

        [Fact]
        public void ProcessUpdate_IncrementalReplacesAndBacksUpFiles_RollBackRestoresThem()
        {
            File.WriteAllText(Installed, "old");
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddEntry(Payload, "new");
                zip.Save(stream);
                package = stream.ToArray();
            }
            SetInstalledVersion("1.1.0");
            var updater = new VersionUpdater(new SeldaNixVersionChecker(new SecurePerimeterRestApi()));

            versionJson = Json("1.0.0", "1.2.0", true, false);
            UpdateTo(updater, "1.2.0");
            Assert.Equal("new", File.ReadAllText(Installed));
            Assert.Equal("old", File.ReadAllText(Backup + Payload));

            versionJson = Json("1.0.0", "1.1.0", false, true);
            UpdateTo(updater, "1.1.0");
            Assert.Equal("old", File.ReadAllText(Installed));
        }

        public void Dispose()
        {
            listener.Stop();
            File.Delete(Installed);
            if (File.Exists(Path.Combine(updates, VersionFile))) File.Delete(Path.Combine(updates, VersionFile));
            if (Directory.Exists(Backup)) Directory.Delete(Backup, true);
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(MsKey, false);
        }
    }
}
