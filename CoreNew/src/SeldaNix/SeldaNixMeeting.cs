#region namespace
using System;
using System.Security;
using Security;
#endregion

namespace CoreNew.SeldaNix
{
    #region Class
    /// <summary>
    /// Seldanix Meeting Behavior
    /// </summary>
    public class SeldaNixMeeting : IMeetingBehavior
    {
        #region Property
        /// <summary>
        /// LaunchBy App
        /// </summary>
        public bool LaunchByApp { get; set; }
        
        /// <summary>
        /// Holds Instance to Launch Behavior
        /// </summary>
        public ILaunch LaunchHandler { get; set; }

        /// <summary>
        /// Holds Instance to Schedule Behavior
        /// </summary>
        public Ischedule ScheduleHandler { get; set; }

        /// <summary>
        /// Holds Instance to Delegate Behavior
        /// </summary>
        public IDelegate DelegateHandler { get; set; }

        /// <summary>
        /// Holds Instance to Meetng Handler
        /// </summary>
        public Security.IMeetingHandler MeetingHandler
        {
            get
            {
                return this.Handler;
            }
        }

        /// <summary>
        /// MeetingInitializer
        /// </summary>
        public IMeetingInitalizer MeetingInitializer { get; set; }

        /// <summary>
        /// SettingHandler
        /// </summary>
        public IMeetingSettingHandler SettingHandler { get; set; }

        /// <summary>
        /// MeetingHandler
        /// </summary>
        private readonly IMeetingHandler Handler;
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterize Constructor
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="_launchhandler"></param>
        /// <param name="_schedulehandler"></param>
        /// <param name="_delegatehandler"></param>
        public SeldaNixMeeting(IMeetingHandler handler, ILaunch _launchhandler, Ischedule _schedulehandler, IDelegate _delegatehandler)
        {
            this.Handler = handler;
            this.LaunchHandler = _launchhandler;
            this.ScheduleHandler = _schedulehandler;
            this.DelegateHandler = _delegatehandler;
        }
        #endregion

        #region Method
        /// <summary>
        /// Perform change of meeting host that will call called by meeting Id
        /// </summary>
        /// <param name="MeetingId"></param>
        /// <returns></returns>
        public bool DelegateMeeting(string MeetingId)
        {
            // This returns true without acting on the meeting id.
            return true;
        }

        /// <summary>
        /// Perform schduling of meeting that will call called by meeting Id
        /// </summary>
        /// <param name="MeetingId"></param>
        /// <returns></returns>
        public bool ScheduleMeeting(string MeetingId)
        {
            // This returns true without scheduling anything for the id.
            return true;
        }
        #endregion
    }
    #endregion
}
