/*
 * Queues analytics events from any caller and sends them to Mixpanel from one long-running
 * background task. A lazily created singleton builds the unstarted task and a client.
 * StartMixPanelEventManager starts the task once, and AddMixPanelEvent enqueues events. The task
 * takes items in order, fills their per-event properties and calls Track. Dispose ends adding,
 * after which the task drains what is left and exits. A separate per-event-name timestamp
 * dictionary is kept for callers to read.
 */
using Infrastructure;
using Mixpanel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace MixPanelEventProcessor
{
    /// <summary>
    /// Custom event manager for mixpanel events.
    /// All events are added to blockingCollection and are processed in a separate thread. On exit, manager will flush events in blockingcollection.
    /// </summary>
    public class MixPanelEventManager : IMixPanelEventManager
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Read outside the lock by Instance; volatile makes the double-checked creation under
        /// padlock publish the fully built object.
        /// </summary>
        private static volatile MixPanelEventManager instance = null;

        private Task MixpanelRunner;

        private static readonly object padlock = new object();

        /// <summary>
        /// Held by the consumer loop for a whole pass, including its sleeps and the consuming
        /// foreach.
        /// </summary>
        private static readonly object _syncobj = new object();

        /// <summary>
        /// May stay null if the constructor's lookup fails; the consumer loop asks again before
        /// each pass.
        /// </summary>
        private MixpanelClient _client;

        /// <summary>
        /// Guards against starting MixpanelRunner twice, since Task.Start throws on a task that has
        /// already been started.
        /// </summary>
        private bool isProcessorStarted = false;

        private Dictionary<string, System.DateTime> _mixpanelEventTimer;

        public static MixPanelEventManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new MixPanelEventManager();
                        }
                    }
                }
                return instance;
            }
        }
        
        public Dictionary<string, System.DateTime> MixpanelEventTimer { get { if (_mixpanelEventTimer == null) { _mixpanelEventTimer = new Dictionary<string, DateTime>(); } return _mixpanelEventTimer; } } 

        /// <summary>
        /// Uses the default backing store, a FIFO queue with no capacity limit, so Add does not
        /// wait for the consumer.
        /// </summary>
        public BlockingCollection<MixPanelEventInfo> blockingCollection = new BlockingCollection<MixPanelEventInfo>();

        private Infrastructure.ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        //Instantiating new connection for mixpanel event processing
        private MixPanelEventManager()
        {
            try
            {
                Logger.Info("In MixPanelEventManager: Instantiating MixPanel Thread");             
                MixpanelRunner = new Task(() => { ProcessEvent(); }, TaskCreationOptions.LongRunning);
                this._client = MixpanelClient.GetCurrentClient();
             }
            catch(Exception ex)
            {
                Logger.Error("Error while instantiating Mixpanel Event Processor",ex);
            }
        }

        //start the mixpanel manager thread.
        public void StartMixPanelEventManager()
        {
            try
            {
                if (!isProcessorStarted && (MixpanelRunner != null))
                    MixpanelRunner.Start();
                // The flag is set whenever Start did not throw, including when MixpanelRunner is
                // null, so later calls do nothing.
                isProcessorStarted = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Mixpanel Event processor cannot be started", ex);
                isProcessorStarted = false;
            }
        }

        //Thread checks every 1s for events in blocking collection and process them. Sleep a time of 5sec if no events found.
        private void ProcessEvent()
        {
            // IsCompleted turns true only after CompleteAdding has been called and the queue is
            // empty, so queued events are still sent after Dispose.
            while (this.blockingCollection != null && !this.blockingCollection.IsCompleted)
            {
                try
                {
                    lock (_syncobj)
                    {
                        // Each pass waits one second, and an empty queue adds five more, so an
                        // idle queue is checked about every six seconds.
                        Thread.Sleep(1000);
                        if (blockingCollection != null && (blockingCollection.Count <= 0))
                        {
                            Thread.Sleep(5000);
                            continue;
                        }
                        try
                        {
                            // Without a client the items stay queued, and the loop retries here
                            // after the one-second wait, skipping the five-second one because the
                            // queue is not empty.
                            if (_client == null)
                                _client = MixpanelClient.GetCurrentClient();                                                   
                            if (_client != null && (this.blockingCollection != null) && (!this.blockingCollection.IsCompleted))
                            {
                                // GetConsumingEnumerable removes each item as it is yielded and
                                // blocks while the queue is empty, so this foreach normally runs
                                // until CompleteAdding. If the update or Track throws, the item
                                // already taken is lost, and consuming resumes on the next outer
                                // pass.
                                foreach (MixPanelEventInfo item in this.blockingCollection.GetConsumingEnumerable())
                                {
                                    // Items with a null or empty event name are taken off the
                                    // queue and dropped without being sent.
                                    if (!string.IsNullOrEmpty(item.EventName))
                                    {
                                        Logger.Info(string.Format("Processing MixPanel Event For eventname {0} with meetingid {1} appointmentid{2}",item.TrackingEvt.EventName, item.MeetingId, item.AppointmentId));
                                        MixPanelEventInfo.UpdateMixPanelInfo(item);
                                        _client.Track(item.TrackingEvt);                                       
                                    }
                                }
                            }
                        }                   
                        catch (Exception ex)
                        {                          
                            Logger.Error("An error occured while processing mixpanel queue", ex);
                        }
                    }                 
                }
                catch (Exception ex)
                {                 
                    Logger.Error("An error occured while processing mixpanle queue", ex);
                }
            }
        }

        //Marks the queue as complete so that no more events are added.
        public void Dispose()
        {
            try
            {
                if (blockingCollection != null)
                {
                    // Only stops further adds; the method does not wait for the task to finish
                    // sending the remaining events.
                    this.blockingCollection.CompleteAdding();
                }
            }
            catch(Exception ex)
            {
                Logger.Error("An error occured while disposing mixpanle queue", ex);
            }
        }

        //Adds single Mixpanel event to blocking collection
        public void AddMixPanelEvent(MixPanelEventInfo _mixpanelEventInfo)
        {
            try
            {
                // After Dispose this Add throws InvalidOperationException, which the catch logs,
                // so the event is discarded.
                this.blockingCollection.Add(_mixpanelEventInfo);
                Logger.Info(string.Format("An event is added to mixpanel queue eventname {0} meetingid{1}", _mixpanelEventInfo.EventName,_mixpanelEventInfo.MeetingId));
               
            }
            catch(Exception ex)
            {
                Logger.Error("An error occured while adding mixpanel events",ex);
            }
        }

        public  void AddToMixpanelTimerDictionary(string eventName)
        {
            try
            {
                // A repeated event name overwrites the earlier timestamp with the current local
                // time; a null name makes the dictionary throw, which is logged.
                if (MixpanelEventTimer.ContainsKey(eventName))
                {
                    MixpanelEventTimer[eventName] = DateTime.Now;
                }
                else
                {                 
                    MixpanelEventTimer.Add(eventName, DateTime.Now);
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unable to add to mixpanel timer dictionary", ex);
            }
        }
    }
}
