using Analytics.Interfaces;
using Infrastructure;
using System;
using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;

namespace CoreNew
{
    /// <summary>
    /// Base for a client instance. It holds the services the add-in wires in: meeting behaviour,
    /// data, analytics and log upload.
    /// </summary>
    public abstract class Client
    {
        public abstract void Quit();
        #region Properties

        public string Version { get; set; }

        /// <summary>
        /// Nullable, so "never set" can be told apart from false. Both flags are static and shared
        /// by every client instance.
        /// </summary>
        public static bool? ShowSingleInviteToHost { get; set; }
        public static bool AllowLocationUrlRemove { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        /// <value>
        /// The Type.
        /// </value>
        public ClientType Type { get; set; }

        /// <summary>
        /// Gets or sets the method of delegate.
        /// </summary>
        /// <value>
        /// The method of delegate.
        /// </value>
        public IMeetingBehavior MeetingMedium { get; set; }

        /// <summary>
        /// Gets or sets the data medium.
        /// </summary>
        /// <value>
        /// The data medium.
        /// </value>
        public MessagingService.IDataService DataMedium { get; set; }
        
        /// <summary>
        /// Gets or sets the analytics manager.
        /// </summary>
        /// <value>
        /// The analytics manager.
        /// </value>
        public IIndigoAnalytics AnalyticsManager { get; set; }

        public ILogUploader LogUploader { get; set; }
        #endregion
    }
}
