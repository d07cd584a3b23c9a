using System;
namespace AddinUpdater
{
    public interface IVersionUpdater
    {
        bool isPerMachineBuild { get; set; }
        bool IsUpdaterProcRunning();
        void LaunchUpdater(IAddinUpdateInfo addinUpdateInfo, UpdateType type);
        IAddinUpdateInfo CheckForUpdates();
        void StartUpgrade();
        void ProcessUpdate(UpdateType type, IAddinUpdateInfo addinUpdateInfo);
        event EventHandler NotifyUpgrade;
    }
    /// <summary>
    /// Kinds of update passed to LaunchUpdater and ProcessUpdate; None is the last member.
    /// </summary>
    public enum UpdateType
    {
        Mandatory,
        NonMandatoryIncremntal,
        NonMandatory,
        RollBack,
        None
    }
    /// <summary>
    /// Progress stages for an upgrade: started, then completed or failed.
    /// </summary>
    public enum UpgradeState
    {
        Started,
        Completed,
        Failed
    }
}
