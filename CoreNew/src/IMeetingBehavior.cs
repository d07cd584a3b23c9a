/*
 * Groups a meeting's handlers for launch, scheduling, delegation, settings and initialization as
 * settable properties, plus a read-only MeetingHandler.
 */
using Security;

namespace CoreNew
{
    public interface IMeetingBehavior
    {        
        ILaunch LaunchHandler { get; set; }
        Ischedule ScheduleHandler { get; set; }
        IDelegate DelegateHandler { get; set; }
        IMeetingSettingHandler SettingHandler { get; set; }
        IMeetingInitalizer MeetingInitializer { get; set; }
        IMeetingHandler MeetingHandler{ get; }
    }
}
