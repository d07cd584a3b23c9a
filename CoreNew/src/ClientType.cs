/*
 * Enumerates client kinds; OUTLOOK is an alias that shares outlook's value, zero.
 */
namespace CoreNew
{
    public enum ClientType
    {
        outlook,
        skype,
        OutlookCalendar,
        OUTLOOK = outlook
    }

}
