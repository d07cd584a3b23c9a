/*
 * Event data for the upgrade notification. FireUpgradeCallBack fills in the stage reached
 * (Started, Completed or Failed) and the update type before raising the event.
 */
using System;

namespace AddinUpdater
{
    public class UpgradeEventArgs : EventArgs
    {
        private UpgradeState _currentUpgradeState;
        private UpdateType _currentUpgradeType;


        public UpgradeState CurrentUpgradeState
        {
            get { return _currentUpgradeState; }
            set { _currentUpgradeState = value; }
        }

        public UpdateType CurrentUpgradeType
        {
            get { return _currentUpgradeType; }
            set { _currentUpgradeType = value; }
        }
    }
}
