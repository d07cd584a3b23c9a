// Example: does the host's part, as Outlook does, for the add-in on the Outlook stand-in. It
// starts ThisAddIn, hands it the ribbon buttons named on standard input and shuts it down.
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using OutlookDesignNew;

namespace OutlookHost
{
    public static class Program
    {
        public static void Main()
        {
            var application = new Application();
            var addIn = new ThisAddIn();
            addIn.Startup(application);

            var buttons = new Dictionary<string, Action>
            {
                { "schedule", addIn.Ribbon.ScheduleMeeting_Click },
                { "add", addIn.Ribbon.AddMeeting_Click },
                { "join", addIn.Ribbon.JoinMeeting_Click },
                { "start", addIn.Ribbon.StartMyMeeting_Click },
                { "settings", addIn.Ribbon.MeetingSettings_Click },
                { "defaults", addIn.Ribbon.DefaultSettings_Click },
                { "about", addIn.Ribbon.About_Click }
            };
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string name = line.Trim();
                Action click;
                if (!buttons.TryGetValue(name, out click))
                {
                    Console.WriteLine("unknown button: " + name);
                    continue;
                }
                click();
                Console.WriteLine("ran " + name);
            }
            addIn.Shutdown();
        }
    }
}
