/*
 * Declares the contract for a disposable event queue that is started once, accepts tracking events
 * and records timestamps per event name.
 */
using System;
using System.Collections.Generic;

namespace MixPanelEventProcessor
{
    public interface IMixPanelEventManager : IDisposable
    {
        void StartMixPanelEventManager();

        void AddMixPanelEvent(MixPanelEventInfo _mixpanelEventInfo);

        void AddToMixpanelTimerDictionary(string eventName);

        Dictionary<string, System.DateTime> MixpanelEventTimer { get; }
    }
}
