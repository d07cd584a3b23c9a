using System;
using System.Runtime.InteropServices;
using Infrastructure;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace OutlookClient.Wrappers
{
    /// <summary>
    /// This class does the event handling for <see cref="Explorer"/>
    /// </summary>
    public class OutlookExplorerContainer : OutlookItemBase
    {
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Gets the explorer whose events is being handled.
        /// </summary>
        /// <value>
        /// The explorer.
        /// </value>
        public Explorer Explorer { get; private set; }

        /// <summary>
        /// Gets the current Outlook session object reference.
        /// </summary>
        /// <value>
        /// The outlook session.
        /// </value>
        public static NameSpace Namespace { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlookExplorerContainer"/> class.
        /// </summary>
        /// <param name="explorer">The outlook explorer.</param>
        public OutlookExplorerContainer(Explorer explorer)
        {
            this.Explorer = explorer;
            // The session is stored in a static property, so the most recently constructed
            // container sets it for every user of Namespace.
            Namespace = this.Explorer.Session;

            // Connect events
            this.ConnectEvents();
        }

        /// <summary>
        /// Attaches the folder switch and close handlers to the explorer.
        /// </summary>
        public override void ConnectEvents()
        {
            ((ExplorerEvents_10_Event)this.Explorer).FolderSwitch += Explorer_FolderSwitch;
            ((ExplorerEvents_10_Event)this.Explorer).Close += Explorer_Close;
        }

        /// <summary>
        /// Detaches the handlers that ConnectEvents attached.
        /// </summary>
        public override void DisconnectEvents()
        {
            Logger.Info(string.Format(Resource.LogDisConnectEvents, "explorer"));
            ((ExplorerEvents_10_Event)this.Explorer).FolderSwitch -= Explorer_FolderSwitch;
            ((ExplorerEvents_10_Event)this.Explorer).Close -= Explorer_Close;
        }

        /// <summary>
        /// Event Name is "FolderSwitch" and it handles when folder is switched
        /// </summary>
        private void Explorer_FolderSwitch()
        {
            try
            {
                // The cast yields null when the current folder is not a Folder, and that null is
                // stored as the active folder.
                OutlookActiveItems.ActiveFolder = this.Explorer.CurrentFolder as Folder;
                OnUpdateRibbon();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Event Name is "Close" and it handles when outlook session is closed.
        /// </summary>
        private void Explorer_Close()
        {
            try
            {
                // OnClose runs before events are disconnected and the COM object is released,
                // while Explorer is still usable.
                OnClose();
                DisconnectEvents();

                // Clean Up the COM objects
                if (Explorer != null)
                {
                    // FinalReleaseComObject drops every reference count on the runtime callable
                    // wrapper, so no other holder of this Explorer may use it afterwards.
                    Marshal.FinalReleaseComObject(Explorer);
                }

                this.Explorer = null;
                // The collect and wait push any remaining COM wrappers through finalization so
                // that the client can release them.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }
    }
}
