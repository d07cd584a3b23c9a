using Infrastructure;

using Microsoft.Office.Interop.Word;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Utils;

namespace OutlookClient.Extension
{
    /// <summary>
    /// Extension methods on Inspector and AppointmentItem that format the invite body through the
    /// Word editor and change custom field flags.
    /// </summary>
    public static class OlInspectorExtension
    {
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Updates style of body of invite into RTF
        /// </summary>
        public static void UpdateStyle(this Microsoft.Office.Interop.Outlook.Inspector insp)
        {
            try
            {
                if (insp != null)
                {
                    Document docx;
                    docx = insp.WordEditor;
                    if (docx != null)
                    {
                        // The positional true is isBold, so the bold pass runs before the italic
                        // pass, and each pass reads the body text again.
                        ApplyStyle(ref docx, true);
                        ApplyStyle(ref docx, isItalic: true);

                        // Releases the Word document reference taken from WordEditor once both
                        // passes are done.
                        Marshal.ReleaseComObject(docx);
                        docx = null;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Logger.Info("An unexpected error in UpdateStyle: "+ exception.Message);
            }           
        }

        /// <summary>
        /// Returns true when the header passes complete or are skipped, and false on any exception.
        /// </summary>
        public static bool FormatContent(this Microsoft.Office.Interop.Outlook.Inspector inspector, bool isSingleInvite, bool isupdateheader = true)
        {
            try
            {
                UpdateStyle(inspector); //Update RTF style
                if (isupdateheader)
                {
                    Document wordEditor;
                    wordEditor = inspector.WordEditor;

                    if (wordEditor != null)
                    {
                        // This is null when the open item is not an appointment, and then
                        // single-invite headers keep their style.
                        AppointmentItem appointmentItem = inspector.CurrentItem as AppointmentItem;
                        Range range = wordEditor.Range();
                        object missing = System.Reflection.Missing.Value;

                        // On each hit Find narrows range to the found text, so the loop styles
                        // every occurrence in turn. The Missing values fill the optional Execute
                        // parameters.
                        while (range.Find.Execute(Outlook.GetHeader(false, isSingleInvite), missing, missing, missing, missing, missing,
                                                        missing, missing, missing, missing, missing, missing,
                                                        missing, missing, missing))
                        {
                            //Check for Multiple invite and format accordingly
                            if (!isSingleInvite)
                            {
                                range.Bold = 1;
                                range.Font.Size = 16;
                                range.Style = WdBuiltinStyle.wdStyleHeading1;
                            }
                            else
                            {
                                //Applying style only for single invite
                                //if outlook invite then apply header_text
                                if (appointmentItem != null && appointmentItem.MeetingStatus == OlMeetingStatus.olMeeting)
                                {
                                    range.Style = WdBuiltinStyle.wdStyleHeader; //Do not remove this format
                                }
                            }
                        }///loop

                        // The previous loop left range narrowed to the last hit, so it is reset to
                        // the whole body before searching for the second header.
                        range = wordEditor.Range();
                        while (range.Find.Execute(Outlook.GetHeader(true, isSingleInvite), missing, missing, missing, missing, missing,
                                                        missing, missing, missing, missing, missing, missing,
                                                        missing, missing, missing))
                        {
                            if (!isSingleInvite)
                            {
                                range.Bold = 1;
                                range.Font.Size = 16;
                                range.Style = WdBuiltinStyle.wdStyleHeading1;
                            }
                            else
                            {
                                //Applying style only for single invite
                                //if outlook invite then apply header_text
                                if (appointmentItem != null && appointmentItem.MeetingStatus == OlMeetingStatus.olMeeting)
                                {
                                    range.Style = WdBuiltinStyle.wdStyleHeader; //Do not remove this format
                                }
                            }
                        }

                        // Releases the range, item and document references taken here, as
                        // UpdateStyle does for its document.
                        Marshal.ReleaseComObject(range);
                        if (appointmentItem != null)
                            Marshal.ReleaseComObject(appointmentItem);
                        Marshal.ReleaseComObject(wordEditor);
                    }

                    return true;
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the bookmarks that earlier versions set around the invite (the
        /// email_body_bkmrk_* names without "_new"), so that only the current ones stay.
        /// </summary>
        public static void DeletePrevBookMarkTags(this Microsoft.Office.Interop.Outlook.Inspector insp)
        {
            try
            {
                Document docx = insp.WordEditor;
                if (docx != null)
                {
                    string[] names = { Resource.email_body_bkmrk_start, Resource.email_body_bkmrk_user, Resource.email_body_bkmrk_moderator_start, Resource.email_body_bkmrk_end };
                    // Collected first, because deleting changes the collection being enumerated.
                    foreach (Bookmark bookmark in docx.Bookmarks.Cast<Bookmark>().Where(b => names.Contains(b.Name)).ToList())
                    {
                        bookmark.Delete();
                    }
                    Marshal.ReleaseComObject(docx);
                }
            }
            catch (System.Exception exception)
            {
                Logger.Info("An unexpected error in DeletePrevBookMarkTags: " + exception.Message);
            }
        }

        /// <summary>
        /// Bookmarks the invite in the body with the email_body_bkmrk_*_new names (start at the
        /// participant header, user over the join URL, moderator start at the organizer header,
        /// end at the end of the body) and makes each meeting URL of the invite a link.
        /// </summary>
        public static void UpdateUrl(this Microsoft.Office.Interop.Outlook.Inspector insp)
        {
            try
            {
                Document docx = insp.WordEditor;
                if (docx == null)
                    return;
                string text = docx.Range().Text ?? string.Empty;
                // The single-invite delimiter is looked for first; both headers are the same
                // delimiter there, so the organizer part starts at its second occurrence.
                int start = text.IndexOf(Outlook.GetHeader(false, true));
                int moderator = start < 0 ? -1 : text.IndexOf(Outlook.GetHeader(true, true), start + 1);
                if (start < 0)
                {
                    start = text.IndexOf(Outlook.GetHeader(false, false));
                    moderator = text.IndexOf(Outlook.GetHeader(true, false));
                }
                if (start >= 0)
                {
                    var urls = new List<KeyValuePair<int, string>>();
                    for (int index = start; ;)
                    {
                        string url = text.Substring(index).GetUrl();
                        if (url.Length == 0)
                            break;
                        index = text.IndexOf(url, index);
                        urls.Add(new KeyValuePair<int, string>(index, url));
                        index += url.Length;
                    }
                    docx.Bookmarks.Add(Resource.email_body_bkmrk_start_new, docx.Range(start, start));
                    if (moderator >= 0)
                        docx.Bookmarks.Add(Resource.email_body_bkmrk_moderator_start_new, docx.Range(moderator, moderator));
                    docx.Bookmarks.Add(Resource.email_body_bkmrk_end_new, docx.Range(text.Length, text.Length));
                    // Links are added from the last URL back, so that the positions of the
                    // earlier ones stay valid.
                    for (int i = urls.Count - 1; i >= 0; i--)
                    {
                        Range range = docx.Range(urls[i].Key, urls[i].Key + urls[i].Value.Length);
                        if (i == 0)
                            docx.Bookmarks.Add(Resource.email_body_bkmrk_user_new, range);
                        docx.Hyperlinks.Add(range, urls[i].Value);
                    }
                }
                Marshal.ReleaseComObject(docx);
            }
            catch (System.Exception exception)
            {
                Logger.Info("An unexpected error in UpdateUrl: " + exception.Message);
            }
        }

        /// <summary>
        /// Set user properties to not be printed by Outlook Print Handler
        /// </summary>
        /// <param name="appt"></param>
        public static void SuppressUserPropertyPrinting(this AppointmentItem appt)
        {
            UserProperties props = null;
            UserProperty prop = null;
            try
            {
                //Type of the UserProperty
                Type propType;
                long dispId = 107; //UserProperty DisplayFormat
                                      //https://msdn.microsoft.com/en-us/library/cc842290.aspx

                long lngVisible = 65; //UserProperty Flag
                                      //https://msdn.microsoft.com/en-us/library/cc842244.aspx

                long lngHidden = 4;  //UserProperty Flag

                // A member name of the form "[DispID=n]" makes InvokeMember call the COM member by
                // dispatch id through IDispatch instead of by name.
                string propInString = $"[DispID={dispId}]";
                props = appt.UserProperties;
                if (props.Count > 0)
                {
                    // COM collections are 1-based, so the index runs from 1 to Count inclusive.
                    for (int i = 1; i <= props.Count; i++)
                    {
                        prop = props[i];
                        if (prop != null)
                        {
                            // Only these three fields are changed, matched by name ignoring case.
                            if (prop.Name.Equals("Moderator Passcode", StringComparison.CurrentCultureIgnoreCase) ||
                                prop.Name.Equals("RALSATIX Mid", StringComparison.CurrentCultureIgnoreCase) ||
                                prop.Name.Equals("typeofmeeting", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Get the type object. Bind flags as GetProperty
                                propType = prop.GetType();
                                object dispIdProp = propType.InvokeMember(propInString, System.Reflection.BindingFlags.GetProperty, null, prop, null);
                                //There is flag value 4 for hidden properties in outlook, need to remove is as it need to be shown in description(for Rich text format)
                                //Detailed on this flag value : https://msdn.microsoft.com/en-us/library/office/cc842487.aspx
                                //Remove that flag and then set the property
                                //create an object array as the invokemember method expects
                                long flagValue = Int64.MinValue;
                                if (dispIdProp != null)
                                    Int64.TryParse(dispIdProp.ToString(), out flagValue);

                                // MinValue remains only when the getter returned null, and a value
                                // already equal to lngVisible is left alone.
                                if (flagValue != Int64.MinValue && flagValue != lngVisible)
                                {

                                    // Clears only the hidden bit and keeps the other bits, for
                                    // example 69 becomes 65.
                                    flagValue = flagValue & ~(lngHidden);

                                    object[] newVisibility = new object[1] { flagValue };

                                    propType.InvokeMember(propInString, System.Reflection.BindingFlags.SetProperty, null, prop, newVisibility);
                                }
                            }
                            // Dropped after each item, so finally releases a property only when an
                            // exception stopped the loop while it was in use.
                            prop = null;
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                Logger.Error("Failed to suppress printing for user properties", exp);
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                    prop = null;
                }

                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                    props = null;
                }

                //Collect GC to remove all COM objects
                GC.Collect();
            }
        }
        /// <summary>
        /// Bolds text wrapped in '*' or italicises text wrapped in '_' by letting Word AutoFormat
        /// convert the markers.
        /// </summary>
        private static void ApplyStyle(ref Document docx, bool isBold = false, bool isItalic = false)
        {
            string Pattern = string.Empty;
            if (isBold)
            {
                // Lazy match that ends at the next '*'. It skips text that starts with whitespace
                // or with either section title.
                Pattern = @"\*(?!MEETING ORGANIZER INFORMATION)(?!PARTICIPANT INFORMATION)(?!\s)(.*?)\*"; //Applies bold format between 2 numbers of '*'.
            }

            if (isItalic)
            {
                Pattern = @"_(?!\s)(.*?)_"; //Applies italic format between 2 numbers of '_'.
            }

            Regex rx = new Regex(Pattern);
            string matchText;
            // Matches come from the plain text, but Find searches from the start of the document,
            // so a repeated identical match always finds the first occurrence.
            foreach (Match match in rx.Matches(docx.Range().Text))
            {
                //Get the matched text from the body
                matchText = match.Groups[0].Value;
                //Now search this text in docx
                var range = docx.Range();
                if (range.Find.Execute(matchText))
                {
                    int start = range.Start;
                    // Widens the range one character past the closing marker before AutoFormat
                    // runs on it.
                    int finish = range.End + 1;
                    range = docx.Range(start, finish);
                    range.AutoFormat();
                }
            }
        }
    }
}
