using System;
using System.Collections.Generic;
using System.Reflection;
using AddinUpdater;
using Analytics;
using CoreNew.SeldaNix;
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Extension;
using Infrastructure.Model;
using MessagingService;
using MessagingService.Enum;
using Microsoft.Office.Interop.Outlook;
using MixPanelEventProcessor;
using OutlookClient;
using OutlookClient.Wrappers;
using Security.SeldaNix;
using Utils;
using Exception = System.Exception;

namespace OutlookDesignNew
{
    /// <summary>
    /// The add-in's start. Outlook calls Startup with its Application when it loads the add-in and
    /// Shutdown when it closes; Startup creates the services, joins them to the Outlook client and
    /// hands the client the events of Outlook's explorer and inspectors.
    /// </summary>
    public class ThisAddIn
    {
        #region -- Declarations --

        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        private Application application;
        private Outlook client;
        private IDataService dataService;
        private IVersionUpdater versionUpdater;

        /// <summary>
        /// The wrapped explorer and inspectors; they are kept here so that their event handlers
        /// live as long as their windows.
        /// </summary>
        private readonly List<OutlookItemBase> containers = new List<OutlookItemBase>();

        /// <summary>
        /// The ribbon whose buttons hand the user's actions to the Outlook client.
        /// </summary>
        public Ribbon Ribbon { get; private set; }

        #endregion -- Declarations End --

        #region -- Startup and Shutdown --

        /// <summary>
        /// Creates the services and the Outlook client, hands the client Outlook's explorer and
        /// inspectors, loads the signed-in user's features and checks for an update.
        /// </summary>
        public void Startup(Application application)
        {
            try
            {
                Logger.Info(Resource.LogAddinStartup);
                this.application = application;
                ReadSettings();
                Outlook.RegisterToExceptionEvents();

                // SeldaNixData loads the saved configuration into Configuration.Instance.
                var repository = new SeldaNixRepository();
                dataService = new SeldaNixData(repository);
                var serverHandler = new SecurePerimeterRestApi();
                var authentication = new SeldaNixServerAuthentication(repository, dataService);
                var meetingHandler = new SeldaNixMeetingHandler(authentication, serverHandler);
                var launch = new SeldaNixLaunch(meetingHandler, new SeldaNixBrowserLaunch(), new SeldaNixAppLauncher(), dataService, authentication);
                var schedule = new SeldaNixSchedule(meetingHandler, authentication);
                var meeting = new SeldaNixMeeting(meetingHandler, launch, schedule, new SeldaNixDelegate(meetingHandler, schedule, dataService, authentication))
                {
                    SettingHandler = new SeldaNixMeetingSettingHandler(dataService, serverHandler, meetingHandler, authentication),
                    MeetingInitializer = new SeldaNixMeetingInitializer(meetingHandler, authentication)
                };

                var mixPanelManager = MixPanelEventManager.Instance;
                mixPanelManager.StartMixPanelEventManager();
                var analytics = new IndigoAnalytics(new OutlookAppTokenManager(serverHandler));
                client = new Outlook(application, Settings.VersionInfo, meeting, dataService, analytics, mixPanelManager, new SeldaNixLogUploader(Configuration.Instance.User));
                OutlookActiveItems.App = application;
                OutlookActiveItems.Client = client;
                Ribbon = new Ribbon(client, application);

                Connect(new OutlookExplorerContainer(application.ActiveExplorer()));
                application.Inspectors.NewInspector += Inspectors_NewInspector;

                // The sign-in and each token refresh publish with isSync as the sender.
                authentication.DataPublisher += (sender, e) => FetchFeatures(sender as bool?);
                if (Configuration.Instance.LoggedIn)
                {
                    FetchFeatures(false);
                    if (Configuration.Instance.O365UpgradePitch && !Configuration.Instance.DontShow_O365_Upgrade)
                        client.UpgradePopUp(Outlook.CreateMixPanelEvent("O365_PitchShown", "O365_Pitch_Shown"));
                }

                versionUpdater = new VersionUpdater(new SeldaNixVersionChecker(serverHandler));
                versionUpdater.NotifyUpgrade += VersionUpdater_NotifyUpgrade;
                CheckForUpdates();
                Logger.Info(Resource.LogAddinEventLoaded);
                client.LogLoadTime();
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcAddinStartUp, e);
            }
        }

        /// <summary>
        /// Closes the Outlook client and stops the Mixpanel queue and the logger.
        /// </summary>
        public void Shutdown()
        {
            if (client != null)
                client.Quit();
            MixPanelEventManager.Instance.Dispose();
            Logger.Dispose();
        }

        #endregion -- Startup and Shutdown End --

        #region -- Helper Methods --

        /// <summary>
        /// Sets Settings from the appSettings of the add-in's own config file
        /// (OutlookDesignNew.dll.config beside the add-in), and the add-in's and Outlook's versions.
        /// </summary>
        private static void ReadSettings()
        {
            var appSettings = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
            Settings.SeldaNixApiUrl = appSettings["SeldaNixApiUrl"].Value;
            Settings.AllowUpdate = appSettings["AllowUpdate"].Value;
            Settings.UpdaterUrl = appSettings["UpdaterUrl"].Value;
            Settings.UpdaterFileName = appSettings["UpdaterFileName"].Value;
            Settings.VersionInfo = Utility.ProductVersion();
            Settings.OutlookVersion = Utility.GetOfficeVersion();
        }

        /// <summary>
        /// Fetches the signed-in user's features.
        /// </summary>
        private void FetchFeatures(bool? isSync)
        {
            client.Login(isSync);
            client.UpdateFeatures();
        }

        /// <summary>
        /// Hands the container's requests to the Outlook client and its refresh to the ribbon.
        /// </summary>
        private void Connect(OutlookItemBase container)
        {
            container.UpdateMeeting += client.UpdateMeeting;
            container.DeleteMeeting += client.DeleteAppointment;
            container.ShowMessage += client.ShowMessage;
            container.UpdateRibbon += (sender, e) => Ribbon.Invalidate();
            container.CloseItem += (sender, e) => containers.Remove((OutlookItemBase)sender);
            containers.Add(container);
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            try
            {
                var container = new OutlookInspectorContainer(inspector, client.MeetingMedium);
                // Only appointment windows are followed.
                if (container.Appointment != null)
                {
                    Connect(container);
                    client.UpdateModeratorContent(container);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Checks for an update when updates are allowed and processes it: the full updater runs once
        /// the user agrees (per-machine installs are only told), incremental updates and roll-backs
        /// run at once.
        /// </summary>
        private void CheckForUpdates()
        {
            versionUpdater.StartUpgrade();
            if (!Convert.ToBoolean(Settings.AllowUpdate))
                return;
            IAddinUpdateInfo info = versionUpdater.CheckForUpdates();
            UpdateType type = info._updateType;
            if (type == UpdateType.None)
                return;
            if (type == UpdateType.Mandatory || type == UpdateType.NonMandatory)
            {
                if (versionUpdater.isPerMachineBuild)
                {
                    dataService.GetData(SeldaNixDataType.MSIUpgrade);
                    return;
                }
                var answer = dataService.GetData(type == UpdateType.Mandatory ? SeldaNixDataType.MandatoryUpgrade : SeldaNixDataType.NonMandatoryUpgrade);
                if (!answer.GetValue(eKey.CommonDialogResult))
                    return;
            }
            versionUpdater.ProcessUpdate(type, info);
        }

        /// <summary>
        /// Shows the updater's progress and outcome; after a successful update Outlook restarts if
        /// the user asks for it.
        /// </summary>
        private void VersionUpdater_NotifyUpgrade(object sender, EventArgs e)
        {
            try
            {
                var upgrade = (UpgradeEventArgs)e;
                Logger.Info(Resource.LogUpdateProcess + ": " + upgrade.CurrentUpgradeState);
                if (upgrade.CurrentUpgradeState == UpgradeState.Started)
                {
                    dataService.UpgradeProgress(SeldaNixDataType.UpgradeStart);
                }
                else if (upgrade.CurrentUpgradeState == UpgradeState.Completed)
                {
                    dataService.UpgradeProgress(SeldaNixDataType.UpgradeComplete);
                    if (dataService.GetData(SeldaNixDataType.UpgradeSuccessful).GetValue(eKey.CommonDialogResult))
                    {
                        Logger.Info(Resource.OutlookRestarted);
                        client.Restart();
                    }
                }
                else
                {
                    dataService.UpgradeProgress(SeldaNixDataType.UpgradeFailed);
                    dataService.GetData(SeldaNixDataType.UpgradeFailed);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogUpdateProcess, ex);
            }
        }

        #endregion -- Helper Methods End --
    }
}
