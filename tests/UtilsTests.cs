using System;
using System.IO;
using Infrastructure;
using Microsoft.Win32;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Utility rules the jobs rest on: meeting times, the service's JSON contracts, the
    /// launcher and package type read from the registry.
    /// </summary>
    public class UtilsTests
    {
        [Fact]
        public void MeetingTimesRoundUpAndBecomeEpochMilliseconds()
        {
            var hour = TimeSpan.FromHours(1);
            // An exact hour stays as it is. One second past it rounds up to the next hour.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), Utility.RoundUpHour(new DateTime(2024, 5, 1, 10, 0, 0), hour));
            Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 0), Utility.RoundUpHour(new DateTime(2024, 5, 1, 10, 0, 1), hour));
            var local = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Local);
            // A local time is converted through its own offset.
            Assert.Equal(new DateTimeOffset(local).ToUnixTimeMilliseconds(), local.DateTimeToLong());
        }

        [Fact]
        public void ServiceContractsSerializeAndDeserialize()
        {
            string json = Utility.Serialize(new AppAccessTokenRequest { ClientId = "id", ClientSecret = "secret" });
            // grant_type is never set here, yet it must appear in the serialized request.
            Assert.Contains("\"grant_type\":\"client_credentials\"", json);
            Assert.Contains("\"client_id\":\"id\"", json);

            var token = Utility.Deserialize<AppAccessTokenResponse>("{\"access_token\":\"abc\",\"expires_in\":3600,\"scope\":{\"app\":\"outlook\"}}");
            Assert.Equal("abc", token.AccessToken);
            Assert.Equal(3600, token.ExpiresIn);
            Assert.Equal("outlook", token.Scope.App);
            // A body that isn't JSON, such as an HTML error page, gives null rather than an
            // exception.
            Assert.Null(Utility.Deserialize<AppAccessTokenResponse>("<html>502</html>"));
        }

        [Fact]
        public void UninstallPassesEveryMsiexecSwitch()
        {
            const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Outlook Addin";
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "uninstall-" + Guid.NewGuid().ToString("N"))).FullName;
            string path = Environment.GetEnvironmentVariable("PATH"), log = Path.Combine(folder, "args");
            try
            {
                File.WriteAllText(Path.Combine(folder, "MsiExec.exe"), "#!/bin/sh\nprintf '%s' \"$*\" > \"" + log + "\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "MsiExec.exe")).WaitForExit();
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey)) key.SetValue("UninstallString", "MsiExec.exe /X{1234} /qn");

                Assert.True(Utility.Uninstall());
                Assert.Equal("/X{1234} /qn", File.ReadAllText(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LauncherPathAndPackageTypeComeFromTheRegistry()
        {
            const string AddinKey = @"Software\SeldaNix\Outlook Addin";
            try
            {
                SetCommand("ralsatix", "\"/opt/ralsatix/launcher\" \"%1\"");
                Assert.Equal("/opt/ralsatix/launcher", Utility.GetLauncherPath_Refactor());
                // With both handlers registered, bjnb's launcher is the one returned. The quotes
                // and "%1" are stripped.
                SetCommand("bjnb", "\"/opt/bjnb/launcher\" \"%1\"");
                Assert.Equal("/opt/bjnb/launcher", Utility.GetLauncherPath_Refactor());

                // With no add-in key, the package type is Exe.
                Assert.Equal("Exe", Utility.ReturnPackageType());
                using (var key = Registry.CurrentUser.CreateSubKey(AddinKey)) key.SetValue("IsPerUserBuild", "True");
                Assert.Equal("PerUser", Utility.ReturnPackageType());
                using (var key = Registry.LocalMachine.CreateSubKey(AddinKey)) key.SetValue("version", "4.1.2");
                // The machine-wide key outranks the per-user flag, which is still set.
                Assert.Equal("PerMachine", Utility.ReturnPackageType());
                Assert.Equal("4.1.2", Utility.ProductVersion());
            }
            finally
            {
                // Passing false makes deleting a key that was never created a no-op, so cleanup
                // works after an early failure.
                Registry.ClassesRoot.DeleteSubKeyTree("ralsatix", false);
                Registry.ClassesRoot.DeleteSubKeyTree("bjnb", false);
                Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(AddinKey, false);
            }
        }

        static void SetCommand(string protocol, string command)
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(protocol + @"\shell\open\command")) key.SetValue(null, command);
        }
    }
}
