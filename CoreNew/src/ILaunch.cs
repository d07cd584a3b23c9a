/*
 * Contract for joining meetings by type, by app or by browser, each returning an OperationResult,
 * with a settable LaunchResult property.
 */
using MixPanelEventProcessor;
using Infrastructure.Enums;

namespace CoreNew
{
    public interface ILaunch
    {
        OperationResult LaunchResult { get; set; }
        OperationResult LaunchMeeting(string type, MixPanelEventInfo mp);
        OperationResult LaunchByApp(string meetingname, string meetingId, string participantCode, string userName);
        OperationResult LaunchByBrowser(string meetingId, string code);
    }
}
