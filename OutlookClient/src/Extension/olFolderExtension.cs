/*
 * Extension methods over Outlook interop objects that check access bits on folders and
 * appointments, and that read, add and remove appointment user properties. They also cut
 * appointment RTF text at marker strings, expand attendees to SMTP addresses, and resolve the SMTP
 * addresses behind a folder's mailbox. For a shared Exchange calendar, the data path is
 * GetExchangeCalendarProviderInfo, then GetMailBoxSMTP, which reads a mailbox name with
 * GetMailBoxDNFromStoreId and resolves it through GetSMTPEX and GetAliasFromEntry. Every method
 * except IsValidForCancel catches exceptions and falls back to an empty, false or null result
 * instead of throwing. Most COM objects they fetch are released with Marshal.ReleaseComObject
 * before returning.
 */
using Infrastructure;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utils;
using Exception = System.Exception;

namespace OutlookClient.Extension
{
    public static class olFolderExtension
    {
        /// <summary>
        /// Shared logger for failures that the methods swallow, and for the cancel check's result.
        /// </summary>
        private static ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// MAPI property tags read through PropertyAccessor: the store provider, an address entry's
        /// proxy addresses, and the access bitmask used by the permission checks.
        /// </summary>
        private const string PR_MDB_PROVIDER = "http://schemas.microsoft.com/mapi/proptag/0x34140102";
        private const string PR_EMS_AB_PROXY_ADDRESSES = "http://schemas.microsoft.com/mapi/proptag/0x800F101F";
        private const string PR_ACCESS = "http://schemas.microsoft.com/mapi/proptag/0x0FF40003";
        private const string PR_SENDER_NAME_W = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";

        /// <summary>
        /// Bit masks tested against the access bitmask; each permission method tests one bit. For
        /// example, a value of 6 sets the read (2) and delete (4) bits but not create (16), so
        /// CanReadAppointment and CanDeleteAppointment return true and CheckCreatePermission
        /// returns false.
        /// </summary>
        private const int MAPI_ACCESS_CREATE_CONTENTS = 16;
        private const int MAPI_ACCESS_MODIFY = 1;
        private const int MAPI_ACCESS_DELETE = 4;
        private const int MAPI_ACCESS_READ = 2;

        /// <summary>
        /// Returns the folder's store provider as an upper-case string from
        /// GetProviderInfoToString, or an empty string for a null folder, a null accessor or any
        /// failure.
        /// </summary>
        public static string GetProviderInfo(this Folder fol)
        {
            string result = string.Empty;
            try
            {
                if (fol != null)
                {
                    PropertyAccessor pa = fol.PropertyAccessor;
                    if (pa != null)
                    {
                        result = GetProviderInfoToString(pa);
                        // The accessor is released here only on the success path; a throw in
                        // GetProviderInfoToString is already caught inside it, so this line is
                        // still reached.
                        Marshal.ReleaseComObject(pa);
                        pa = null;
                    }
                }
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// True only when the read bit is set in the appointment's access bitmask; a missing
        /// property, a null appointment or any COM failure gives false.
        /// </summary>
        public static bool CanReadAppointment(this AppointmentItem appt)
        {
            bool result = false;
            try
            {
                PropertyAccessor pa = appt.PropertyAccessor;
                if (pa != null)
                {
                    // The inner catch swallows a failed property read so that the accessor is
                    // still released below; the outer catch covers failures in reaching the
                    // accessor itself, such as a null appointment.
                    try
                    {
                        int val = pa.GetProperty(PR_ACCESS);
                        if ((val & MAPI_ACCESS_READ) != 0)
                        {
                            result = true;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    Marshal.ReleaseComObject(pa);
                    pa = null;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same pattern as CanReadAppointment, but tests the delete bit (4) of the access bitmask.
        /// </summary>
        public static bool CanDeleteAppointment(this AppointmentItem appt)
        {
            bool result = false;
            try
            {
                PropertyAccessor pa = appt.PropertyAccessor;
                if (pa != null)
                {
                    try
                    {
                        int val = pa.GetProperty(PR_ACCESS);
                        if ((val & MAPI_ACCESS_DELETE) != 0)
                        {
                            result = true;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    Marshal.ReleaseComObject(pa);
                    pa = null;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>       
        /// Adds SeldaNix Info as UserDefined Properties in the calendar appointment
        /// </summary>
        /// <param name="appointment">appointment to which props need to be added</param>
        /// <param name="key">key</param>
        /// <param name="val">val</param>
        public static void AddUserProperty(this AppointmentItem appointment, string key, string val)
        {
            // Both COM objects start as null so that the finally block can release whichever ones
            // were obtained before a failure.
            UserProperties appProps = null;
            UserProperty prop = null;
            try
            {
                appProps = appointment.UserProperties;
                // The property is added as a text property, and the false argument keeps it off
                // the folder's field list. Failures are logged and swallowed, so callers get no
                // sign that the value was not stored.
                prop = appProps.Add(key, OlUserPropertyType.olText, false, OlFormatText.olFormatTextText);
                prop.Value = val;
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcAddUserProperty, ex);
            }
            finally
            {
                if (prop != null)
                    Marshal.ReleaseComObject(prop);
                if (appProps != null)
                    Marshal.ReleaseComObject(appProps);
            }
        }

        /// <summary>       
        /// Removes the SeldaNixInfo from the properties of the calendar appointment
        /// </summary>       
        /// <param name="appointment">appointment to which props need to be removed</param>
        /// <param name="key">key</param>
        public static void RemoveUserProperty(this AppointmentItem appointment, string key)
        {
            UserProperties appProps = null;
            UserProperty prop = null;
            try
            {
                // A failure at any step, including a lookup or delete that throws, is logged and
                // swallowed. The finally block then releases whatever was obtained.
                appProps = appointment.UserProperties;
                prop = appProps[key];
                prop.Delete();
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcAddUserProperty, ex);
            }
            finally
            {
                if (prop != null)
                    Marshal.ReleaseComObject(prop);
                if (appProps != null)
                    Marshal.ReleaseComObject(appProps);
            }
        }

        /// <summary>
        /// Get properties posted in UserPropertiesEx of an appointment
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="ap">appointment instance</param>
        /// <returns>On Success returns the value of the property; else null; </returns>
        public static object GetUserPropertyVal(this AppointmentItem ap, string key)
        {
            // Returns the raw Value of the named property, or null when the appointment, its
            // UserProperties or the property is missing, or when a COM call throws.
            UserProperties appProps = null;
            UserProperty prop = null;
            try
            {
                // Reads UserProperties once, to test it for null and keep it for the release
                // below.
                if (ap != null && (appProps = ap.UserProperties) != null)
                {
                    prop = appProps.Find(key);

                    if (prop != null)
                        return prop.Value;
                    else
                        return null;
                }
                else return null;
            }
            catch (Exception ex)
            {
                Logger.Error(Resource.LogExcGetUserProperty, ex);
                return null;
            }
            finally
            {
                if (appProps != null)
                    Marshal.ReleaseComObject(appProps);
                if (prop != null)
                    Marshal.ReleaseComObject(prop);
            }
        }

        /// <summary>
        /// Decides whether a recurring occurrence or exception carries the same meeting ID property
        /// as its parent. Null appointments, single appointments and masters return true without
        /// checks. Any exception is logged and also returns true, because ret is only changed on
        /// the final comparison.
        /// </summary>
        public static bool IsApptSameAsParent(this AppointmentItem apptItem)
        {
            bool ret = true;
            try
            {
                if (apptItem != null)
                {
                    if (apptItem.RecurrenceState == OlRecurrenceState.olApptOccurrence ||
                            apptItem.RecurrenceState == OlRecurrenceState.olApptException)
                    {
                        // Reads the same user property key on the child here and on the parent
                        // below; a non-string value would make the cast throw and take the catch
                        // path, which returns true.
                        var childMeetingID = (string)(GetUserPropertyVal(apptItem, "RALSATIX Mid"));
                        if (string.IsNullOrWhiteSpace(childMeetingID))
                        {
                            // A child with no ID returns false only when its body is non-null and
                            // fails ContainsBJNurl. Otherwise it goes on to the parent check,
                            // where a blank child ID can only match a blank parent ID, and that
                            // case already returns false.
                            if ((apptItem.Body != null && !apptItem.Body.ContainsBJNurl()))
                                return !ret;
                        }
                        // Parent is cast directly, so a parent that is not an AppointmentItem
                        // throws and ends in the catch path, which returns true.
                        AppointmentItem parentAppointmentItem = (AppointmentItem)apptItem.Parent;

                        var parentMeetingID = (parentAppointmentItem != null) ? (string)(GetUserPropertyVal(parentAppointmentItem, "RALSATIX Mid")) : string.Empty;
                        if (string.IsNullOrWhiteSpace(parentMeetingID))
                        {
                            return !ret;
                        }
                        // Ordinal, case-sensitive comparison: IDs that differ only in case count
                        // as different and give false.
                        ret = string.Equals(childMeetingID, parentMeetingID);
                    }
                }
                return ret;
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occurred at IsApptSameAsParent method as :" + exp.Message);
                return ret;
            }
        }

        /// <summary>
        /// True only when the create-contents bit (16) is set in the folder's access bitmask. It
        /// follows the same nested-catch pattern as CanReadAppointment, so that the accessor is
        /// released even when the read fails.
        /// </summary>
        public static bool CheckCreatePermission(this Folder fol)
        {
            bool result = false;
            try
            {
                PropertyAccessor pa = fol.PropertyAccessor;
                if (pa != null)
                {
                    try
                    {
                        int val = pa.GetProperty(PR_ACCESS);
                        if ((val & MAPI_ACCESS_CREATE_CONTENTS) != 0)
                        {
                            result = true;
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                    Marshal.ReleaseComObject(pa);
                    pa = null;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Fills shareCalender from the mailbox's SMTP addresses: all of them become aliases, and
        /// the first is used as both the remote and local provider name. When GetMailBoxSMTP
        /// returns an empty list, SMTP[0] throws after SetAliases has run with an empty array, and
        /// the catch leaves the remaining fields as they were.
        /// </summary>
        public static void GetExchangeCalendarProviderInfo(this Folder fol, NameSpace ns, ref SharedCalenderInfo shareCalender)
        {
            try
            {
                List<string> SMTP = fol.GetMailBoxSMTP(ns);
                shareCalender.SetAliases(SMTP.ToArray());
                shareCalender.ProviderRemoteName = SMTP[0];
                shareCalender.ProviderLocalName = SMTP[0];
                shareCalender.ProviderID = "Exchange";
                shareCalender.ProviderName = fol.Name;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// True only for a non-null appointment that is either not recurring or is the series
        /// master, and whose meeting status is cancelled. Unlike the other methods, it has no try
        /// block, so COM exceptions reach the caller.
        /// </summary>
        public static bool IsValidForCancel(this AppointmentItem ap)
        {
            bool ret = ap != null;
            if(ret)
            {
                ret = !ap.IsRecurring || (ap.IsRecurring && (ap.RecurrenceState == OlRecurrenceState.olApptMaster));
            }
            if (ret)
            {
                ret = ap.MeetingStatus == OlMeetingStatus.olMeetingCanceled;
            }
            Logger.Info($"is Meeting valid for cancel {ret}");

            return ret;
        }

        /// <summary>
        /// Decodes the RTF bytes with the system default encoding and cuts the text at the first
        /// organizer section marker and then at the participant marker. The result is still RTF
        /// text, only shortened. Any exception yields an empty string.
        /// </summary>
        static public string TrimSingleInviteContent(this AppointmentItem olAppointment)
        {
            try
            {
                dynamic plainTextBody = System.Text.Encoding.Default.GetString(olAppointment.RTFBody);

                string singleInviteDelimiter = @".......................................";
                string rtfFontRun = @"\hich\af31502\dbch\af31501\loch\f31502 ";

                // The last copy of this RTF font-control run is cut from a working copy so that
                // markers split by it can still be found. A run at index 0 is left in place,
                // because the test is greater than zero.
                int lastBJIndex = plainTextBody.LastIndexOf(rtfFontRun);
                string plainTextBodyTemp = plainTextBody;
                if (lastBJIndex > 0)
                {
                    plainTextBodyTemp = plainTextBody.Remove(lastBJIndex, rtfFontRun.Length);
                }
                // This position comes from the working copy. The two only differ after the removed
                // run, so positions before it still agree and later ones are moved on below.
                int minIndex = plainTextBodyTemp.IndexOf(singleInviteDelimiter);

                // Counts runs of exactly 39 dots, the same length as singleInviteDelimiter.
                int delimiterOccurrence = System.Text.RegularExpressions.Regex.Matches(plainTextBodyTemp, @"\.{39}").Count;
                // Only a body with exactly one delimiter match is checked. It is logged as altered
                // when the delimiter was not found at all, or when ContainsBJNurl fails from that
                // position. The log does not change what is returned.
                if (delimiterOccurrence > 0 && delimiterOccurrence < 2)
                {
                    if (minIndex == -1 || !plainTextBodyTemp.ContainsBJNurl(minIndex))
                    {
                        Logger.Error("DELIMITER WAS TAMPERED");
                    }
                }

                if (minIndex < 0)
                {
                    // Falls back to the organizer header when the delimiter is absent from the
                    // working copy.
                    minIndex = plainTextBodyTemp.IndexOf("***MEETING ORGANIZER INFORMATION(THIS WILL NOT BE SENT TO PARTICIPANTS)***");
                }
                // A position past the removed run is moved on by the run's length, so that it
                // points into the unmodified body.
                if (lastBJIndex > 0 && minIndex > lastBJIndex)
                    minIndex += rtfFontRun.Length;
                // The run is 39 characters long. For example, with the run at 100 and the
                // delimiter at 250 in the working copy, minIndex becomes 289, and the original
                // body is cut there.
                if (minIndex >= 0)
                {
                    plainTextBody = plainTextBody.Remove(minIndex);
                }
                // The participant search runs on the already shortened body, so it can only find a
                // marker that comes before the organizer cut. Without a delimiter, it falls back
                // to the participant header text.
                int participantIndex = plainTextBody.IndexOf(singleInviteDelimiter);

                if (participantIndex < 0)
                {
                    participantIndex = plainTextBody.IndexOf("***PARTICIPANT INFORMATION***");
                }
                if (participantIndex >= 0)
                {
                    plainTextBody = plainTextBody.Remove(participantIndex);
                }
                return plainTextBody;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Cuts the decoded RTF text at the organizer header and, when removeparticipant is set,
        /// also at the participant header. The organizer position is found in the copy without the
        /// font run and mapped back to the original in the same way as in TrimSingleInviteContent.
        /// </summary>
        static public string TrimContent(this AppointmentItem olAppointment, bool removeparticipant = false, bool isContentTrimmed = false)
        {
            try
            {
                dynamic plainTextBody = System.Text.Encoding.Default.GetString(olAppointment.RTFBody);

                string rtfFontRun = @"\hich\af31502\dbch\af31501\loch\f31502 ";
                int lastBJIndex = plainTextBody.LastIndexOf(rtfFontRun);
                string plainTextBodyTemp = plainTextBody;
                if (lastBJIndex > 0)
                {
                    plainTextBodyTemp = plainTextBody.Remove(lastBJIndex, rtfFontRun.Length);
                }
                int organizerIndex = plainTextBodyTemp.IndexOf("***MEETING ORGANIZER INFORMATION(THIS WILL NOT BE SENT TO PARTICIPANTS)***");
                // As in TrimSingleInviteContent, a position past the removed run is moved on by
                // the run's length to point into the unmodified body.
                if (lastBJIndex > 0 && organizerIndex > lastBJIndex)
                    organizerIndex += rtfFontRun.Length;
                // The participant position is taken from the body before the organizer cut, not
                // from the working copy.
                int participantIndex = plainTextBody.IndexOf("***PARTICIPANT INFORMATION***");
                if (organizerIndex >= 0) plainTextBody = plainTextBody.Remove(organizerIndex);
                if (participantIndex >= 0 && removeparticipant) plainTextBody = plainTextBody.Remove(participantIndex);
                return plainTextBody;
            }
            catch (Exception ex)
            {
                // On failure, the plain Body is returned so the caller does not get a blank
                // result. When isContentTrimmed is set, an empty string is returned instead.
                Logger.Error("Error while trim content", ex);
                // In case the trimming content faied as some point.To avoid blank we are returning original appointment.

                if (isContentTrimmed)
                {
                    return string.Empty;
                }
                else return olAppointment.Body;
            }
        }

        /// <summary>
        /// Collects attendee SMTP addresses from the recipient list, expanding distribution lists
        /// into their members. Duplicates are kept, and entries of other types add nothing. On an
        /// exception it logs and returns the addresses gathered up to that point.
        /// </summary>
        static public string[] GetAttendees(this AppointmentItem olAppointment)
        {
            List<string> attendees = new List<string>();
            try
            {
                Recipients recipientList = olAppointment.Recipients;

                Recipient rec = null; AddressEntry addEntry = null;
                foreach (Recipient recipientItem in recipientList)
                {
                    rec = recipientItem; addEntry = rec.AddressEntry;

                    // The entry type picks the source of the address: SMTP and contact entries use
                    // Recipient.Address, and Exchange users use their primary SMTP address.
                    OlAddressEntryUserType addBookType = addEntry.AddressEntryUserType;
                    string address = string.Empty;
                    switch (addBookType)
                    {
                        case OlAddressEntryUserType.olOutlookContactAddressEntry:
                        case OlAddressEntryUserType.olSmtpAddressEntry:
                            address = rec.Address;
                            break;
                        case OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                            ExchangeUser exUser = addEntry.GetExchangeUser();
                            if (exUser != null)
                                address = exUser.PrimarySmtpAddress;
                            break;
                        case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                        case OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                            // An Exchange list gives its members through GetExchangeDistributionList;
                            // a local list, which is no Exchange list, through its own entry. Members
                            // that are neither Exchange users nor SMTP or contact entries, or that
                            // have no address, are skipped.
                            ExchangeDistributionList exDistList = addEntry.GetExchangeDistributionList();
                            if (exDistList != null || addBookType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                            {
                                AddressEntries addList = exDistList != null ? exDistList.GetExchangeDistributionListMembers() : addEntry.Members;
                                if (addList != null)
                                {
                                    foreach (AddressEntry mem in addList)
                                    {
                                        if (mem != null)
                                        {
                                            // A member that is an Exchange user gives its primary
                                            // SMTP address; an SMTP or contact member gives its
                                            // Address; anything else gives an empty string and is
                                            // skipped below.
                                            string memAdd = mem.GetExchangeUser() != null ? mem.GetExchangeUser().PrimarySmtpAddress
                                                : mem.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry || mem.AddressEntryUserType == OlAddressEntryUserType.olOutlookContactAddressEntry ? mem.Address : string.Empty;
                                            if (!string.IsNullOrWhiteSpace(memAdd))
                                            {
                                                attendees.Add(memAdd);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    // A distribution list leaves address empty, so only its members are added,
                    // never the list itself.
                    if (!string.IsNullOrWhiteSpace(address))
                        attendees.Add(address);
                }
                // These release the entry and recipient of the last loop pass and then the
                // recipient list.
                if (addEntry != null) { Marshal.ReleaseComObject(addEntry); addEntry = null; }
                if (rec != null) { Marshal.ReleaseComObject(rec); rec = null; }
                if (recipientList != null) { Marshal.ReleaseComObject(recipientList); recipientList = null; }
                return attendees.ToArray();
            }
            catch
            {
                Logger.Error("Unable to resolve attendes");
                return attendees.ToArray();
            }
        }
        /// <summary>
        /// Resolves the folder's mailbox name from its store ID, creates a recipient for it and
        /// returns that recipient's SMTP addresses. The primary address comes first when the
        /// mailbox is an Exchange user, followed by the proxy SMTP aliases. It returns an empty
        /// list on any failure.
        /// </summary>
        public static List<string> GetMailBoxSMTP(this Folder fol, NameSpace ns)
        {
            List<string> lstSMTP = new List<string>();
            try
            {
                PropertyAccessor pa = fol.PropertyAccessor;
                if (pa != null)
                {
                    string mailBoxDN = pa.GetMailBoxDNFromStoreId();
                    // GetSMTPEX releases the recipient it is given, so the recipient created here
                    // is not kept or reused.
                    lstSMTP = ns.CreateRecipient(mailBoxDN).GetSMTPEX();
                    Marshal.ReleaseComObject(pa);
                    pa = null;
                }
            }
            catch (System.Exception)
            {
            }
            return lstSMTP;
        }

        /// <summary>
        /// Returns MailBox DN From StoreEntryID
        /// </summary>
        /// <param name="pa">PropertyAccessor Object</param>
        /// <returns>MailBox distinguised Name</returns>
        public static string GetMailBoxDNFromStoreId(this PropertyAccessor pa)
        {
            // Reads a binary property and returns the ASCII text of the second zero-terminated
            // run, counted from offset 63. Any out-of-range access throws and is swallowed, so the
            // result is an empty string.
            string dn = string.Empty;
            try
            {
                byte[] dnBytes = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0FFB0102");
                int index = 63;
                // Skips up to the first zero byte at or after offset 63, then steps past it. For
                // example, with bytes 7, 9, 0, 65, 66, 0 starting at offset 63, index stops at 65
                // and then moves to 66.
                for (; dnBytes[index] != 0 && index < dnBytes.Length; index++) { }
                index++;
                if (index != dnBytes.Length)
                {
                    // The buffer is sized for everything after index, but only cnt bytes are
                    // filled and decoded. In the example above, cnt ends at 2 and the result is
                    // "AB".
                    byte[] actual = new byte[dnBytes.Length - index + 1];
                    int cnt = 0;
                    while (dnBytes[index] != 0 && index < dnBytes.Length)
                    {
                        actual[cnt] = dnBytes[index];
                        index++;
                        cnt++;
                    }
                    dn = System.Text.Encoding.ASCII.GetString(actual, 0, cnt);
                }
            }
            catch (System.Exception)
            {
            }
            return dn;
        }

        /// <summary>
        /// Reads the store provider bytes and converts them with PropertyAccessor.BinaryToString
        /// into a hexadecimal string. It is upper-cased so callers get one case, or an empty string
        /// on failure.
        /// </summary>
        public static string GetProviderInfoToString(this PropertyAccessor pa)
        {
            string providerInfo = string.Empty;
            try
            {
                dynamic value = pa.GetProperty(PR_MDB_PROVIDER);
                providerInfo = pa.BinaryToString(value).ToUpper();
            }
            catch (Exception)
            {
                providerInfo = string.Empty;
            }
            return providerInfo;
        }
        /// <summary>
        /// Returns every proxy address whose prefix matches "smtp:" in any case, without the
        /// five-character prefix. For example, both "SMTP:x" and "smtp:y" are kept, as "x" and "y",
        /// while other address types are dropped.
        /// </summary>
        public static List<string> GetAliasFromEntry(this AddressEntry user)
        {
            string[] proxyAddress = null;
            List<string> lstSMTPAddresses = new List<string>();
            try
            {
                PropertyAccessor pa = user.PropertyAccessor;
                if (pa != null)
                {
                    try
                    {
                        // A read failure here means the entry has no proxy addresses, so the list
                        // stays empty but the accessor is still released below.
                        proxyAddress = pa.GetProperty(PR_EMS_AB_PROXY_ADDRESSES);
                    }
                    catch (System.Exception)
                    {
                        proxyAddress = null;
                    }
                    if (proxyAddress != null && proxyAddress.Length != 0)
                    {
                        foreach (string address in proxyAddress)
                        {
                            if (address.StartsWith("smtp:", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                string actualAddress = address.Substring("smtp:".Length);
                                lstSMTPAddresses.Add(actualAddress);
                            }
                        }
                    }
                    Marshal.ReleaseComObject(pa);
                    pa = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("An error occured while getting aliases" + e.StackTrace, e);
                proxyAddress = null;
            }
            return lstSMTPAddresses;
        }
        /// <summary>
        /// Resolves the recipient and returns its primary SMTP address, when it is an Exchange
        /// user, followed by its proxy aliases. An unresolved recipient gives an empty list.
        /// </summary>
        public static List<string> GetSMTPEX(this Recipient recip)
        {
            List<string> lstSMTPEx = new List<string>();
            try
            {
                if (recip != null)
                {
                    recip.Resolve();
                    if (recip.Resolved)
                    {
                        AddressEntry add = recip.AddressEntry;
                        if (add != null)
                        {
                            if (add.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry)
                            {
                                ExchangeUser eUser = add.GetExchangeUser();
                                if (eUser != null)
                                {
                                    lstSMTPEx.Add(eUser.PrimarySmtpAddress);
                                    Marshal.ReleaseComObject(eUser);
                                    eUser = null;
                                }
                            }
                            lstSMTPEx.AddRange(GetAliasFromEntry(add));
                            Marshal.ReleaseComObject(add);
                            add = null;
                        }
                    }
                    // The recipient passed in is released here, so callers must not use it after
                    // this call.
                    Marshal.ReleaseComObject(recip);
                    recip = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("An error occured while getting SMTPEX" + e.StackTrace, e);
            }
            return lstSMTPEx;
        }
    }
}
