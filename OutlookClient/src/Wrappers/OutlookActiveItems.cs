/*
 * Keeps static add-in state: the current folder, the application, the client and the item, plus a
 * cache of shared-calendar records matched by folder entry ID. Setting ActiveFolder runs
 * MapDataWithCurrentFolder. For a calendar folder, that method either reuses the cached record's
 * aliases or, for an Exchange delegate folder, builds a record from folder, provider and
 * permission data. In both cases the aliases go to the delegate handler's UpdateOwner. Client must
 * be set before a calendar folder is assigned. AddNewOutlookAppointment creates an appointment in
 * the active calendar folder, or otherwise through App.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Infrastructure;
using Microsoft.Office.Interop.Outlook;
using OutlookClient.Extension;

namespace OutlookClient.Wrappers
{
    public static class OutlookActiveItems
    {
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Lookups take the first record whose FolderId equals the active folder's EntryID. A
        /// cached record with an empty alias array is removed and rebuilt.
        /// </summary>
        private static List<SharedCalenderInfo> _sharedfolderinformation = new List<SharedCalenderInfo>();
        private static Folder _activefolder = null;
        public static Folder ActiveFolder
        {
            get { return _activefolder; }
            set
            {
                if (_activefolder != value)
                    _activefolder = value;
                // Mapping runs on every assignment, even when the same folder is assigned again.
                MapDataWithCurrentFolder();
            }
        }


        public static Application App { get; set; }
        public static Outlook Client { get; set; }
        public static OutlookItemBase ActiveItem { get; set; }
        /// <summary>
        /// Compared with the GetProviderInfo result to recognise an Exchange delegate calendar.
        /// </summary>
        private const string pbExchangeProviderDelegateGuid = "9EB4770074E411CE8C5E00AA004254E2";

        public static void AddNewSharedInformation(SharedCalenderInfo sh)
        {
            try
            {
                _sharedfolderinformation.Add(sh);
            }
            catch
            { Logger.Error("Unable to add new folder to list"); }
        }

        public static void MapDataWithCurrentFolder()
        {
            if (_activefolder != null && _activefolder.DefaultItemType == OlItemType.olAppointmentItem)
            {
                var activefolderInfo = GetActiveSharedCalenderInformation();
                // Rebuilds when no record is cached or the cached record has an empty alias array.
                // A cached record with null Aliases goes to the else branch, which passes null to
                // UpdateOwner.
                if ((activefolderInfo == null) || ((activefolderInfo != null && activefolderInfo.Aliases != null) && activefolderInfo.Aliases.Length == 0))
                {
                    if (activefolderInfo != null && activefolderInfo.Aliases != null && activefolderInfo.Aliases.Length == 0)
                    { _sharedfolderinformation.Remove(activefolderInfo); }
                    // Only Exchange delegate folders become records; other calendars get no
                    // UpdateOwner call.
                    if (_activefolder.GetProviderInfo() == pbExchangeProviderDelegateGuid)
                    {
                        var CalenderInfo = new SharedCalenderInfo();
                        CalenderInfo.Update(ActiveFolder);
                       // Fills the delegate, provider and alias fields from the folder and the
                       // explorer namespace. Because CalenderInfo is passed by ref, the callee may
                       // replace it.
                       _activefolder.GetExchangeCalendarProviderInfo(OutlookExplorerContainer.Namespace, ref CalenderInfo);
                        CalenderInfo.IsCreatePermission = _activefolder.CheckCreatePermission();
                        // A record without aliases is neither cached nor sent, so the next
                        // activation of that folder builds it again.
                        if (CalenderInfo.Aliases != null && CalenderInfo.Aliases.Length != 0)
                        {
                            AddNewSharedInformation(CalenderInfo);
                            StringBuilder sb = new StringBuilder();
                            foreach (var i in CalenderInfo.Aliases)
                            {
                                // Each alias gets a trailing comma, so aliases a and b log as {
                                // a,b, }.
                                sb.Append(i + ",");
                            }
                            Logger.Info("Aliases names for Shared Calender: { " + sb + " }");
                            Client.MeetingMedium.DelegateHandler.UpdateOwner(CalenderInfo.Aliases);
                        }
                    }
                }
                else
                    Client.MeetingMedium.DelegateHandler.UpdateOwner(activefolderInfo.Aliases);
            }
        }


        /// <summary>
        /// Returns null when no folder is active or no cached record matches its entry ID.
        /// </summary>
        public static SharedCalenderInfo GetActiveSharedCalenderInformation()
        {
            if (ActiveFolder != null)
            {
                return
                    _sharedfolderinformation.FirstOrDefault(
                        s => s.FolderId == ActiveFolder.EntryID);
            }
            return null;
        }

        public static AppointmentItem AddNewOutlookAppointment()
        {
            Microsoft.Office.Interop.Outlook.Items items = null;
            AppointmentItem newAppointment = null;
            try
            {
                // A calendar folder adds the item through its own Items, so the item belongs to
                // that folder. If Items is null, the method returns null without falling back to
                // App.
                if (_activefolder != null && _activefolder.DefaultItemType == OlItemType.olAppointmentItem)
                {
                    items = _activefolder.Items;
                    if (items != null)
                        newAppointment = (AppointmentItem) items.Add();
                    return newAppointment;
                }
                if (App != null)
                {
                    return App.CreateItem(
                        OlItemType.olAppointmentItem);
                }
                return null;
            }
            catch (System.Exception e)
            {
                // Any failure is logged and yields null instead of propagating.
                Logger.Error("Unable to create outlook appointment", e);
                return null;
            }
            finally
            {
                // The folder's item collection is released once the appointment is added.
                if (items != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(items);
            }
        }
    }
}
