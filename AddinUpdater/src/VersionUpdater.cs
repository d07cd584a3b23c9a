/*
 * Decides whether the installed add-in needs an update and carries it out. CheckForUpdates
 * compares the version stored in the registry with the server's minimum and latest versions and
 * returns an update kind. ProcessUpdate then starts a background thread for one of three paths:
 * running the external updater and waiting for Windows Installer to finish (LaunchUpdater),
 * downloading and unzipping files straight over the install directory after a backup
 * (LaunchIncrementalUpdater), or restoring that backup (RollBack). These paths share _syncLock,
 * the download and backup folder fields and currentRegistryVer. MoveFiles reads currentRegistryVer
 * when a copy fails, so CheckForUpdates has to run first. Full-update results reach subscribers
 * through the NotifyUpgrade event.
 */
using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

using Ionic.Zip;

using Microsoft.Win32;

namespace AddinUpdater
{
    /// <summary>
    /// Update-check result as callers see it, holding the chosen UpdateType and the server's
    /// VersionInfo. CheckForUpdates returns None with null VersionInfo whenever no check succeeded.
    /// </summary>
    public interface IAddinUpdateInfo
    {
        UpdateType _updateType { get; set; }
        VersionInfo _versionInfo { get; set; }
    }    
    
    public class VersionUpdater : IVersionUpdater
    {
        /// <summary>
        /// Server-side service that supplies the feature check, the version manifest and the
        /// incremental download.
        /// </summary>
        private CoreNew.IVersionCheckerService _versionCheckerService;
        /// <summary>
        /// dueTime is 0 and interval is 1000 * 60 * 60 * 24 = 86,400,000 ms, which is one day.
        /// </summary>
        private const int dueTime = 0;
        private const int interval = 1000 * 60 * 60 * 24;
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Installed version that CheckForUpdates reads from the registry. When a file copy fails,
        /// MoveFiles writes it back through RollBack, so it must be set before an incremental
        /// update runs.
        /// </summary>
        private Version currentRegistryVer;
        /// <summary>
        /// Backing delegate for the explicitly implemented NotifyUpgrade event, which
        /// FireUpgradeCallBack invokes.
        /// </summary>
        private EventHandler _notifyUpgrade;
        private Timer upgradeTimer;
        /// <summary>
        /// Read from the IsPerUserBuild registry value. When it is true, LaunchUpdater fetches the
        /// updater from a PerUser subfolder of the download URL.
        /// </summary>
        public bool isPerUserBuild = false;
        /// <summary>
        /// Set to true by StartUpgrade when the install-parameters file enables updates.
        /// </summary>
        private bool isAllowUpdatePerMachine = false;
        
        /// <summary>
        /// Set when the add-in is installed per machine; such installs are not updated from here.
        /// </summary>
        public bool isPerMachineBuild { get; set; }

        /// <summary>
        /// Download root under the roaming application data folder. Each incremental download goes
        /// into a dated subfolder, and WrapUp deletes the whole tree.
        /// </summary>
        private string updateFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\updates\\";
        /// <summary>
        /// Incremental and rollback copies overwrite files directly in the running application's
        /// base directory.
        /// </summary>
        private string destinationFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Set for each download by PreDownload. It ends in a backslash, so file names can be
        /// appended directly.
        /// </summary>
        private string tempDownloadFolder = "";
        /// <summary>
        /// File name of the downloaded archive. MoveFiles and RollBack skip it, so the archive
        /// itself is never copied into the install directory.
        /// </summary>
        private string downloadFile = "";
        /// <summary>
        /// Holds copies of installed files that an incremental update is about to overwrite.
        /// CreateBackUp recreates it empty each time.
        /// </summary>
        private string backupFolder = AppDomain.CurrentDomain.BaseDirectory + "Backup\\";

        private object _lock = new object();
        /// <summary>
        /// Serializes ProcessUpdate and the update workers (LaunchUpdater, LaunchIncrementalUpdater
        /// and RollBack). Monitor locks are reentrant, so RollBack can take this lock again from
        /// inside LaunchIncrementalUpdater on the same thread without blocking.
        /// </summary>
        private object _syncLock = new object();


        /// <summary>
        /// The injected service is only stored here; no registry or file work happens at
        /// construction.
        /// </summary>
        public VersionUpdater(CoreNew.IVersionCheckerService versionCheckerService)
        {
            _versionCheckerService = versionCheckerService;
        }

        event EventHandler IVersionUpdater.NotifyUpgrade
        {
            // The first subscriber is wrapped in a new delegate, and later ones are combined under
            // a lock on the current delegate. Delegates are immutable, so += stores a new combined
            // instance in the field.
            add
            {
                if (_notifyUpgrade != null)
                {
                    lock (_notifyUpgrade)
                    {
                        _notifyUpgrade += value;
                    }
                }
                else
                {
                    _notifyUpgrade = new EventHandler(value.Invoke);
                }
            }

            // Removing when there are no subscribers does nothing. Removing the last one leaves
            // the field null, so the next add takes the first-subscriber branch again.
            remove
            {
                if (_notifyUpgrade != null)
                {
                    lock (_notifyUpgrade)
                    {
                        _notifyUpgrade -= value;
                    }
                }
            }
        }

        //for migration purpose
        private Version GetOutlookAddinVersionFromRegistry()
        {
            // Looks in HKCU first and falls back to HKLM only when the per-user key is absent. The
            // Version text must parse as System.Version, for example "2.4.1". A key without
            // Version, a bad version string or any other exception makes the method return null
            // after logging.
            Version outlookAddinCurrentVersion = null;
            RegistryKey perUserKey = null;
            RegistryKey perMachineKey = null;
            try
            {
                perUserKey = Registry.CurrentUser.OpenSubKey(Global.REG_KEY_RALSATIX_SOFTWARE);
                if (perUserKey == null)
                {
                    perMachineKey = Registry.LocalMachine.OpenSubKey(Global.REG_KEY_RALSATIX_SOFTWARE);
                    if (perMachineKey != null)
                    {
                        // For such installs ProcessUpdate returns early, and LaunchUpdater
                        // switches to the MSI URL with elevation.
                        isPerMachineBuild = true;
                    }
                }
                if (perUserKey != null && perUserKey.GetValue("Version") != null)
                {
                    outlookAddinCurrentVersion = new Version(perUserKey.GetValue("Version").ToString());
                    // Convert.ToBoolean needs text such as "True" or "False". A missing
                    // IsPerUserBuild value or other text throws, so the whole lookup returns null.
                    isPerUserBuild = Convert.ToBoolean(perUserKey.GetValue("IsPerUserBuild").ToString());
                    Logger.Debug(string.Format(Resource.PerUserRegistryValue, outlookAddinCurrentVersion));                    
                }
                else if (perMachineKey != null && perMachineKey.GetValue("Version") != null)
                {
                    outlookAddinCurrentVersion = new Version(perMachineKey.GetValue("Version").ToString());
                    Logger.Debug(string.Format(Resource.PerMachineRegistryValue, outlookAddinCurrentVersion));
                }
                else
                {
                    Logger.Error(Resource.RegistryFailMsg);
                    outlookAddinCurrentVersion = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(Resource.LogExcFetchRegistryVersion, exception);
                outlookAddinCurrentVersion = null;
            }
            finally
            {
                // Only one of the two keys can have been opened, but both are checked so the
                // handle is released on every path, including after an exception.
                if (perUserKey != null)
                {
                    perUserKey.Close();
                }
                if (perMachineKey != null)
                {
                    perMachineKey.Close();
                }
            }
            return outlookAddinCurrentVersion;
        }

        private void FireUpgradeCallBack(UpgradeState currentUpgradeState, UpdateType upgradeType)
        {
            // Copies the delegate to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot leave a null to invoke. Handlers run
            // synchronously on the calling thread, which for update results is the worker started
            // by ProcessUpdate.
            EventHandler eventHandler = _notifyUpgrade;
            if (eventHandler != null)
            {
                var upgradeEventArgsObj = new UpgradeEventArgs();
                upgradeEventArgsObj.CurrentUpgradeState = currentUpgradeState;
                upgradeEventArgsObj.CurrentUpgradeType = upgradeType;
                eventHandler(this, upgradeEventArgsObj);
            }
        }
        
        /// <summary>
        /// Method to start the update process
        /// </summary>
        public void StartUpgrade()
        {
            // Only records whether the install-parameters file enables updates. A missing or blank
            // file leaves isAllowUpdatePerMachine unchanged. An AllowUpdate setting that is not
            // true/false text makes Convert.ToBoolean throw before the file is read, and every
            // failure is logged and swallowed.
            try
            {
                Logger.Info("Entry point for upgrade");
                Logger.Info(string.Format(Resource.LogAllowUpdate, Infrastructure.Model.Settings.AllowUpdate));
                Logger.Info(Infrastructure.Model.Settings.AllowUpdate);
                Logger.Info(Infrastructure.Model.Settings.UpdaterFileName);
                Logger.Info(Infrastructure.Model.Settings.UpdaterUrl);
                var updateConfig = Convert.ToBoolean(Infrastructure.Model.Settings.AllowUpdate);
                if (File.Exists(Global.INSTALLPARAMPATH))
                {
                    string contents = File.ReadAllText(Global.INSTALLPARAMPATH).ToUpper();
                    if (!(string.IsNullOrWhiteSpace(contents)))
                    {
                        Logger.Info("Install Parameter Content: " + contents);
                        // The text was upper-cased first, so this is a case-insensitive substring
                        // test and matches the pair anywhere in the file.
                        if (contents.Contains("ALLOW_UPDATE=TRUE"))
                        {
                            isAllowUpdatePerMachine = true;
                        }
                    }
                }          
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcStartUpgrade + ex.Message, ex);
            }

        }

        /// <summary>
        /// Method to check if updater process is running
        /// </summary>
        public bool IsUpdaterProcRunning()
        {
            // ProcessName has no ".exe" extension, so the resource holds the bare executable name;
            // LaunchUpdater appends ".exe" to the same value to build the path. The loop stops at
            // the first match.
            var isRunning = false;
            var runningProcess = Process.GetProcesses();
            foreach (var process in runningProcess)
            {
                if (process.ProcessName.Equals(Resource.RALSATIX_UPDATER_PROCESS))
                {
                    isRunning = true;
                    break;
                }
            }
            return isRunning;
        }

        /// <summary>
        ///Method to check if update is available
        /// </summary>
        public IAddinUpdateInfo CheckForUpdates()
        {
            // Goes on only when the feature service answers HTTP 200 with the feature available.
            // Otherwise, and on any exception such as an unparsable version string, it falls
            // through to a None result with null version data.
            AddinUpdateInfo addinUpdateInfo = null;
            try
            {
                var featureInfo = _versionCheckerService.GetFeatureInfoForCurrentUser();
                if (featureInfo?.StatusCode == (int)System.Net.HttpStatusCode.OK && featureInfo.Available)
                {
                    VersionInfo versionInfo = _versionCheckerService.GetOutLookAddinVersionRequired(Infrastructure.Model.Settings.UpdaterUrl, Infrastructure.Model.Settings.UpdaterFileName, updateFolder);
                    // Stored in the field because MoveFiles later needs the pre-update version for
                    // its rollback. This call can also set isPerMachineBuild and isPerUserBuild,
                    // which ProcessUpdate and LaunchUpdater rely on.
                    currentRegistryVer = GetOutlookAddinVersionFromRegistry();
                    
                    if ((versionInfo != null && currentRegistryVer != null))
                    {
                        var currentVersion = new Version(Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
                        var latestVersion = new Version(versionInfo.LatestVersion);
                        var minVersion = new Version(versionInfo.MinVersion);                        

                        if (latestVersion != null && minVersion != null & currentRegistryVer != null)
                        {
                            Logger.Info(string.Format(Resource.VersionInfoDetails, currentVersion, latestVersion, minVersion, currentRegistryVer));                            

                            // Order matters: the server's rollback flag wins, then mandatory, then
                            // optional. With minimum 2.1.0 and latest 2.5.0, registry 2.0.0 or
                            // 2.1.0 gives Mandatory (the minimum itself counts), 2.3.0 gives
                            // NonMandatory or its incremental variant, 2.5.0 gives None with
                            // version data, and 2.6.0 matches no branch and ends as None with null
                            // data.
                            if (Convert.ToBoolean(versionInfo.IsRollback))
                            {
                                Logger.Info("Check For Update: Rollback is needed");
                                addinUpdateInfo = new AddinUpdateInfo(UpdateType.RollBack, versionInfo);
                                return addinUpdateInfo;
                            }
                            else if (currentRegistryVer.CompareTo(minVersion) <= 0)
                            {
                                Logger.Info(Resource.RalsatixMandatoryUpgrade);
                                addinUpdateInfo = new AddinUpdateInfo(UpdateType.Mandatory, versionInfo);
                                return addinUpdateInfo;
                            }
                            else if (currentRegistryVer.CompareTo(latestVersion) == -1)
                            {
                                Logger.Info(string.Format(string.Format(Resource.RalsatixNonMandatoryUpgrade, latestVersion.ToString()), string.Empty));
                                // This manifest flag alone decides between an incremental update,
                                // which ProcessUpdate applies by copying files directly, and a
                                // full run of the external updater.
                                if (Convert.ToBoolean(versionInfo.IsIncrementalUpgrade))
                                {
                                    addinUpdateInfo = new AddinUpdateInfo(UpdateType.NonMandatoryIncremntal, versionInfo);
                                }
                                else
                                {
                                    addinUpdateInfo = new AddinUpdateInfo(UpdateType.NonMandatory, versionInfo);
                                }
                                return addinUpdateInfo;
                            }
                            else if (currentRegistryVer.CompareTo(latestVersion) == 0)
                            {
                                Logger.Info(string.Format(Resource.RalsatixNoUpgrade, latestVersion.ToString()));
                                addinUpdateInfo = new AddinUpdateInfo(UpdateType.None, versionInfo);
                                return addinUpdateInfo;
                            }
                        }
                        else
                        {
                            Logger.Info(Resource.RalsatixVersionCheckerNullResult);
                        }

                    }
                    else if ((versionInfo != null && Convert.ToBoolean(versionInfo.IsRollback)))
                    {
                        Logger.Info(Resource.LogRollBack);
                        addinUpdateInfo = new AddinUpdateInfo(UpdateType.None, versionInfo);
                        return addinUpdateInfo;
                    }
                    else
                    {
                        Logger.Info(Resource.RalsatixVersionCheckerNullResult);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Failed to check for updates:", exc);
            }
            // Common fallback for an unavailable feature, a missing manifest, a registry version
            // newer than the latest, or a caught exception.
            addinUpdateInfo = new AddinUpdateInfo(UpdateType.None, null);
            return addinUpdateInfo;
        }

        /// <summary>
        /// Method to Launch EXE Updater
        /// </summary>
        public void LaunchUpdater(IAddinUpdateInfo addinUpdateInfo, UpdateType type)
        {
            // Runs the external updater hidden and waits for it and for the Windows Installer
            // transaction it triggers. Success is judged by whether the registry version now
            // equals the manifest's latest version. Every path reports Completed or Failed through
            // the event, including a missing executable or a thrown exception.
            try
            {
                lock (_syncLock)
                {
                    Logger.Info(Resource.LogUpgradeStarted);
                    var process = new Process();
                    var downLoadUrl = string.Empty;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + Resource.RALSATIX_UPDATER_PROCESS + ".exe"))
                    {
                        process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + Resource.RALSATIX_UPDATER_PROCESS + ".exe";

                        // Per-machine installs take the MSI package URL and the "runas" verb,
                        // which asks Windows to start the updater elevated.
                        if (isPerMachineBuild)
                        {
                            downLoadUrl = addinUpdateInfo._versionInfo.MsiUpdaterDownloadUrl;
                            process.StartInfo.Verb = "runas";
                        }
                        else if (isPerUserBuild)
                        {
                            // Inserts a PerUser folder before the last path segment, so
                            // ".../files/setup.exe" becomes ".../files/PerUser/setup.exe". With no
                            // slash, pos is -1 and the result is "PerUser/" followed by the whole
                            // URL.
                            var pos = addinUpdateInfo._versionInfo.UpdaterDownloadUrl.LastIndexOf('/');
                            downLoadUrl = addinUpdateInfo._versionInfo.UpdaterDownloadUrl.Substring(0, pos + 1)
                                                    + "PerUser/"
                                                    + addinUpdateInfo._versionInfo.UpdaterDownloadUrl.Substring(pos + 1);
                        }
                        else
                        {
                            downLoadUrl = addinUpdateInfo._versionInfo.UpdaterDownloadUrl;
                        }

                        Logger.Info(string.Format(Resource.LogUpdaterURL, downLoadUrl));
                        // Double quotes are stripped from the URL so it stays a single quoted
                        // argument, and a null URL becomes an empty one.
                        string urlString = "/silentall -nofreqcheck -nogui -url \"" + (downLoadUrl ?? string.Empty).Replace("\"", string.Empty) + "\"";
                        process.StartInfo.Arguments = urlString;
                        Logger.Info(string.Format(Resource.LogMsgRalsatixUpdaterProcessStarted, process.StartInfo.FileName, process.StartInfo.Arguments));
                        Logger.Info(Resource.LogUpdaterFinished);
                        
                        process.Start();
                        var downLoadComplete = false;
                        
                        // Started before the wait below, so the later 200,000 ms limit also counts
                        // the updater's own run time.
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        //wait until the update process(RalsatixUpdater.exe) excec is completed
                        while (IsSeldaNixProcessRunning(Resource.RALSATIX_UPDATER_PROCESS))
                        {
                            //Nothing to do
                        }
                        // The poll above spins without sleeping until no process with the
                        // updater's name remains. Each pass may kill one non-responding instance,
                        // and WaitForExit then collects this process's exit code.
                        Logger.Info(Resource.LogMsgUpdaterProcessFinished);
                        process.WaitForExit();
                        int exitCode = process.ExitCode;
                        Logger.Info($"Updater Process Exit code{exitCode}");
                        process.Close();
                        //from bju.exe we exit with exit code 0 on success
                        //we will watch the installation progress.
                        //if success: we exit the timer count and goes for process update
                        //else : we will exit timer count after 3 min's
                        if (exitCode == 0)
                        {
                            // Two-phase wait on the installer mutex, with each check blocking up
                            // to 200 ms. While the mutex is free and no install has been seen, the
                            // loop keeps polling for one to start. Once the mutex is busy, the
                            // flag stays set and the loop ends the first time it is free again. If
                            // no install ever takes the mutex, the loop runs until the time limit.
                            while (stopWatch.ElapsedMilliseconds < 200000)
                            {
                                if ((WaitForInstallerServiceToBeFree() && !downLoadComplete))
                                {
                                    Logger.Debug("Waiting For installation process to start");
                                    continue;
                                }
                                else
                                {
                                    downLoadComplete = true;
                                    if (!WaitForInstallerServiceToBeFree())
                                    {
                                        Logger.Info("Waiting For installation process to complete");
                                    }
                                    else
                                    {
                                        Logger.Info("Installation process completed");
                                        break;
                                    }
                                }
                            }

                            // Success requires the registry to hold exactly the manifest's latest
                            // version. A null registry version throws here, and the catch reports
                            // Failed.
                            if (GetOutlookAddinVersionFromRegistry().CompareTo(new Version(addinUpdateInfo._versionInfo.LatestVersion)) == 0)
                                FireUpgradeCallBack(UpgradeState.Completed, type);
                            else
                                FireUpgradeCallBack(UpgradeState.Failed, type);
                        }
                        else
                        {
                            FireUpgradeCallBack(UpgradeState.Failed, type);
                        }
                        // Runs after both outcomes of the exit-code check and removes the download
                        // folder.
                        WrapUp();
                        stopWatch.Reset();
                        stopWatch.Stop();
                    }
                    else
                    {
                        // The updater executable is looked for only in the application's base
                        // directory.
                        FireUpgradeCallBack(UpgradeState.Failed, type);
                    }
                }
            }
            catch (Exception exc)
            {
                FireUpgradeCallBack(UpgradeState.Failed, type);
                
                //we need to log the exception message and the stack trace.
                Logger.Error(Resource.LogExcUpdater + exc.Message + exc.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Tests whether Windows Installer is idle by briefly taking its global _MSIExecute mutex,
        /// which the installer holds while an installation runs. Returns true when the mutex was
        /// acquired within 200 ms (it is then released at once) or does not exist, and false when
        /// another process holds it. Other exceptions, such as denied access, propagate to the
        /// caller.
        /// </summary>
        public bool WaitForInstallerServiceToBeFree()
        {
            Mutex mutex = null;
            bool wasAbleToWaitMutex = false;
            try
            {
                mutex = Mutex.OpenExisting(@"Global\_MSIExecute", MutexRights.Synchronize | MutexRights.Modify);
                wasAbleToWaitMutex = mutex.WaitOne(200, false);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // No mutex means no installation is in progress.
                wasAbleToWaitMutex = true;
            }
            catch (ObjectDisposedException)
            {
                wasAbleToWaitMutex = true;
            }
            finally
            {
                // Releases only a mutex this thread actually acquired, because ReleaseMutex on a
                // mutex the thread does not own throws.
                if ((mutex != null) && wasAbleToWaitMutex)
                {
                    mutex.ReleaseMutex();
                }
                mutex?.Close();
            }
            return wasAbleToWaitMutex;
        }

        /// <summary>
        /// check if any seldanix application is running
        /// </summary>
        public bool IsSeldaNixProcessRunning(string processName)
        {
            // Reports whether any process has the given name. Per call it kills at most one
            // process that has stopped responding: the loop ends after the first successful kill,
            // while a failed kill is logged and the next process is tried. It returns true even
            // right after a kill, so a polling caller sees the change on a later call.
            var processList = Process.GetProcessesByName(processName);
            if (processList.Count() > 0)
            {
                foreach (var item in processList)
                {
                    if (!item.Responding)
                    {
                        try
                        {
                            item.Kill();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(Resource.LogExcKillUpdaterProcess, ex);
                            continue;
                        }
                        break;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to proecss update
        /// </summary>
        public void ProcessUpdate(UpdateType type, IAddinUpdateInfo versionUpdateInfo)
        {
            // Picks a worker for a CheckForUpdates result and runs it on a background STA thread,
            // so the call returns at once. The worker takes _syncLock itself and so waits until
            // this method releases it. Priority is the rollback flag, then an incremental update,
            // then, only if no updater process is running, a Mandatory or NonMandatory full
            // update.
            try
            {
                lock (_syncLock)
                {
                    // per-machine installs are not updated from here
                    if (isPerMachineBuild)
                    {
                        return;
                    }

                    Thread thread = null;
                    // The rollback writes the manifest's latest version into the registry after
                    // restoring the backup.
                    if (Convert.ToBoolean(versionUpdateInfo._versionInfo.IsRollback))
                    {
                        thread = new Thread(() =>
                        {
                            RollBack(versionUpdateInfo._versionInfo.LatestVersion.ToString());
                        });
                    }
                    else if (versionUpdateInfo._updateType == UpdateType.NonMandatoryIncremntal && Convert.ToBoolean((versionUpdateInfo._versionInfo.IsIncrementalUpgrade)))
                    {
                        thread = new Thread(() =>
                        {
                            LaunchIncrementalUpdater(versionUpdateInfo);
                        });
                    }
                    //If ralsatixUpdater.exe is already running the thread will return from here.
                    else if (!IsUpdaterProcRunning())
                    {
                        // Any other type, including None, starts no thread.
                        if (versionUpdateInfo._updateType == UpdateType.NonMandatory || versionUpdateInfo._updateType == UpdateType.Mandatory)
                        {
                            thread = new Thread(() =>
                            {
                                FireUpgradeCallBack(UpgradeState.Started, type);
                                LaunchUpdater(versionUpdateInfo, type);
                            })
                            ;
                        }
                    }
                    if (thread != null)
                    {
                        // Background threads do not keep the process alive, so an update in
                        // progress is abandoned if the host exits.
                        thread.TrySetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start();
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogexcProcessUpdate, e);
            }
        }

        /// <summary>
        /// Prepares a clean dated folder, downloads the installer archive into it and unzips it
        /// over the same folder. It then copies the extracted files into the install directory with
        /// a backup and records the new version only if every copy succeeded. No NotifyUpgrade
        /// event is raised on this path. A failed download or an exception in any step skips
        /// WrapUp, so the temporary folder stays.
        /// </summary>
        private void LaunchIncrementalUpdater(IAddinUpdateInfo addinUpdateInfo)
        {
            try
            {
                lock (_syncLock)
                {
                    PreDownload();
                    // UnZip opens tempDownloadFolder plus this name, so the download is expected
                    // to be saved under the URL's file name.
                    downloadFile = Path.GetFileName(addinUpdateInfo._versionInfo.InstallerDownloadurl);
                    if (_versionCheckerService.DownloadFromWeb(Infrastructure.Model.Settings.UpdaterUrl, addinUpdateInfo._versionInfo.InstallerDownloadurl, tempDownloadFolder))
                    {
                        UnZip(tempDownloadFolder + downloadFile, tempDownloadFolder);

                        if (MoveFiles(tempDownloadFolder, false))
                        {
                            UpdateRegistry(addinUpdateInfo._versionInfo.LatestVersion.ToString());
                        }
                        WrapUp();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcIncremenatlUpgrade, ex);
            }
        }

        /// <summary>
        /// Creates updateFolder if needed and gives each run a fresh subfolder named by the current
        /// date in yyyyMMdd form. An earlier folder from the same day is deleted first, so stale
        /// files cannot be copied. Failures are logged and rethrown to LaunchIncrementalUpdater.
        /// </summary>
        private void PreDownload()
        {
            try
            {
                if (!Directory.Exists(updateFolder))
                {
                    Directory.CreateDirectory(updateFolder);
                }
                // InvariantCulture keeps the folder name in Gregorian digits regardless of the
                // user's regional settings.
                tempDownloadFolder = updateFolder + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "\\";
                if (Directory.Exists(tempDownloadFolder))
                {
                    Directory.Delete(tempDownloadFolder, true);
                }
                Logger.Info(string.Format(Resource.LogTempDownLoadFolder, tempDownloadFolder));
                Directory.CreateDirectory(tempDownloadFolder);
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcPreDownLoad);
                throw ex;
            }
        }

        /// <summary>
        /// Extracts every archive entry with DotNetZip and overwrites existing files without
        /// prompting. Entries keep their folder structure, but MoveFiles copies only files at the
        /// top level. Failures are logged and rethrown.
        /// </summary>
        private void UnZip(string file, string unZipTo)
        {
            try
            {
                Logger.Info(string.Format(Resource.LogUnZip, file));
                using (var filesToBeUnZipped = ZipFile.Read(file))
                {
                    filesToBeUnZipped.ExtractAll(unZipTo, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcUnZip, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the whole update folder, including any dated subfolder and archive. Failures are
        /// only logged, so cleanup never changes the update's outcome.
        /// </summary>
        private void WrapUp()
        {
            try
            {
                if (Directory.Exists(updateFolder))
                {
                    Directory.Delete(updateFolder, true);
                }
            }
            catch (Exception exc)
            {
                Logger.Error(Resource.LogExcWrapUp, exc);
            }
        }

        /// <summary>
        /// Copies the files directly in sourcePath, except the downloaded archive, into the install
        /// directory. An update first backs up the installed copies; a rollback skips that step
        /// because CreateBackUp empties backupFolder, which is then the source. On the first failed
        /// copy it restores the files already copied and returns false, so the caller keeps the old
        /// registry version. Other errors are rethrown as a plain exception.
        /// </summary>
        private bool MoveFiles(string sourcePath, bool isRollBack)
        {
            try
            {
                var returnVal = true;
                var archiveDirectory = new DirectoryInfo(sourcePath);
                FileInfo[] filesToCopy = null;
                List<string> backupFileNames = null;
                List<string> copiedFiles = new List<string>();

                filesToCopy = archiveDirectory.GetFiles();
                backupFileNames = new List<string>();

                foreach (var file in filesToCopy)
                {
                    if (file.Name != downloadFile)
                    {
                        backupFileNames.Add(file.Name);
                    }
                }
                //Backup only if its incremental.
                if (!isRollBack)
                {
                    CreateBackUp(backupFileNames);
                }

                foreach (var file in filesToCopy)
                {
                    try
                    {
                        if (sourcePath != null && file.Name != null && file.Name != downloadFile)
                        {
                            Logger.Info("Replacing File: " + file.Name);
                            // Files that vanished from the folder after it was listed are skipped
                            // silently.
                            if (File.Exists(sourcePath + file.Name))
                            {
                                File.Copy(sourcePath + file.Name, destinationFolder + file.Name, true);
                                copiedFiles.Add(file.Name);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(Resource.LogExcCopyFiles, exc);
                        /*
                         * Return false- so that we don't update the registry version.
                         */
                        RollBack(currentRegistryVer.ToString(), copiedFiles);
                        returnVal = false;
                        break;
                    }
                }
                return returnVal;
            }
            catch (Exception exc)
            {
                Logger.Error(Resource.LogExcMoveFiles, exc);
                throw new Exception(Resource.LogExcMoveFiles);
            }
        }

        /// <summary>
        /// Empties and recreates backupFolder, then copies the installed version of each named file
        /// into it. Files not yet in the install directory are skipped, so the backup holds only
        /// files an update will overwrite. Errors are rethrown, which stops MoveFiles before any
        /// file is replaced.
        /// </summary>
        private void CreateBackUp(List<string> backupFileNames)
        {
            try
            {
                if (Directory.Exists(backupFolder))
                {
                    Directory.Delete(backupFolder, true);
                }
                Directory.CreateDirectory(backupFolder);
                foreach (var file in backupFileNames)
                {
                    Logger.Info(string.Format(Resource.LogCreateBackup, Path.GetFileName(file)));
                    if (File.Exists(destinationFolder + file))
                    {
                        File.Copy(destinationFolder + file, backupFolder + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(string.Format(Resource.LogExcCreateBackup, exc));
                throw exc;
            }
        }

        /// <summary>
        /// Sets DisplayVersion in the uninstall key first, then writes the new version to the
        /// current user's add-in key and Office add-in key. The add-in key must exist and hold a
        /// Version value because it is read first. Both Version writes happen only when both keys
        /// opened. Any failure is logged and replaced by a plain exception with the resource
        /// message.
        /// </summary>
        private void UpdateRegistry(string updateVersion)
        {
            RegistryKey perUserKey = null;
            RegistryKey perUserMsKey = null;
            try
            {
                Logger.Info(string.Format(Resource.LogUpdateRegistry, updateVersion));
                perUserKey = Registry.CurrentUser.OpenSubKey(Global.REG_KEY_RALSATIX_SOFTWARE, true);
                perUserMsKey = Registry.CurrentUser.OpenSubKey(Global.REG_MS_KEY_RALSATIX_SOFTWARE, true);
                string currentRegistryVersion = perUserKey.GetValue("Version").ToString();
                UpdateDisplayRegistry(currentRegistryVersion, updateVersion);
                if (perUserKey != null && perUserMsKey != null)
                {
                    perUserKey.SetValue("Version", updateVersion, RegistryValueKind.String);
                    perUserMsKey.SetValue("Version", updateVersion, RegistryValueKind.String);
                }
                Logger.Info(Resource.LogRegistryUpdatd);
            }
            catch (Exception exc)
            {
                Logger.Error(Resource.LogExcUpdateRegistry, exc);
                throw new Exception(Resource.LogRegistryNotUpdated);
            }
            finally
            {
                if (perUserKey != null)
                {
                    perUserKey.Close();
                }
                if (perUserMsKey != null)
                {
                    perUserMsKey.Close();
                }
            }

        }

        /// <summary>
        /// Sets DisplayVersion, the version Windows shows for the installed program, under the
        /// current user's uninstall key. If that key is missing, nothing is written and no error is
        /// raised.
        /// </summary>
        private void UpdateDisplayRegistry(string currentVersion, string latestVersion)
        {
            RegistryKey perUserKey = null;
            Logger.Info(string.Format(Resource.LogDisplayVersionRegistry, latestVersion));

            try
            {
                perUserKey = Registry.CurrentUser.OpenSubKey(Global.REG_WIN_KEY_RALSATIX_SOFTWARE, true);

                if (perUserKey != null)
                {
                    perUserKey.SetValue("DisplayVersion", latestVersion, RegistryValueKind.String);
                }
            }
            catch (Exception exc)
            {
                Logger.Error(Resource.LogExcUpdateDisplayRegistry, exc);
                throw new Exception(Resource.LogDisplayRegistryNotUpdated);
            }
            finally
            {
                if (perUserKey != null)
                {
                    perUserKey.Close();
                }
            }
        }

        /// <summary>
        /// Restores from backupFolder and then writes registryVersion to the registry; without a
        /// backup folder it does neither and still returns true. With no list, every backed-up file
        /// is copied back through MoveFiles. With a list, only the named files are restored: if the
        /// third of five copies failed, the two copied names come back and the registry gets the
        /// pre-update version. It returns false only when an exception escapes.
        /// </summary>
        private bool RollBack(string registryVersion, List<string> copiedFiles = null)
        {
            try
            {
                lock (_syncLock)
                {
                    //copiedFiles == null is a rollback request.  Any incremental updates that FAIL
                    // due to locked up files - must provide a list of files that do not have to be
                    // backed off

                    if (Directory.Exists(backupFolder))
                    {
                        if (copiedFiles == null)
                        {
                            MoveFiles(backupFolder, true);
                        }
                        else
                        {
                            var archiveDirectory = new DirectoryInfo(backupFolder);

                            foreach (var file in archiveDirectory.GetFiles())
                            {
                                try
                                {
                                    if (backupFolder != null && file.Name != null && file.Name != downloadFile && copiedFiles.Contains(file.Name))
                                    {
                                        Logger.Info("Replacing File: " + file.Name);
                                        if (File.Exists(backupFolder + file.Name))
                                        {
                                            File.Copy(backupFolder + file.Name, destinationFolder + file.Name, true);
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.Error(Resource.LogExcCopyFiles, exc);
                                }
                            }

                            // Deleted only on the partial path; a full rollback leaves the backup
                            // folder in place.
                            archiveDirectory.Delete(true);
                        }

                        UpdateRegistry(registryVersion);
                    }
                    
                    return true;
                }                
            }
            catch (Exception exc)
            {
                Logger.Error(Resource.LogExcRollBack, exc);
                return false;
            }
        }
    }
}
