using System;
using System.Xml.Serialization;

namespace Infrastructure.Model
{
    /// <summary>
    /// Process-wide settings singleton. Every persisted setter except User sets IsChanged when the
    /// stored value actually differs. Nothing here clears IsChanged, so the caller resets it after
    /// saving.
    /// </summary>
    public class Configuration
    {
        #region variables
        [XmlIgnore]
        private string m_user;
        [XmlIgnore]
        private string m_password;
        [XmlIgnore]
        private string m_preference;
        [XmlIgnore]
        private string m_delegatorstoken;
        [XmlIgnore]
        private string token;
        private string refresh_token;
        private bool m_rememberpreference;
       

        private bool val_loggedIn;

        /// <summary>
        /// Created eagerly by the static initializer, so Instance is never null and every caller
        /// shares this one object.
        /// </summary>
        [XmlIgnore]
        private static Configuration _instance = new Configuration();
        [XmlIgnore]
        private bool m_ispersonalmeeting;
        [XmlIgnore]
        private string val_user_id;
        [XmlIgnore]
        private long val_enterprise_id;
        [XmlIgnore]
        private string val_enterprise_name;
        [XmlIgnore]
        private bool val_hasTokenChanged;
        [XmlIgnore]
        private bool val_connectivity;
        [XmlIgnore]
        private bool doNotShow_MaxLimit_Large_Meeting;
        [XmlIgnore]
        private bool doNotShow_O365_Upgrade;
        [XmlIgnore]
        private bool o365_Upgrade_Pitch; // since the user might not have accepted to upgrade i am tring to store, when pitched the O365 upgrade pitch 
        [XmlIgnore]
        private bool o365_Continue; // continue is clicked or not.
        [XmlIgnore]
        private bool o365_Uninstall; // uninstall is clicked or not.

        [XmlIgnore]
        private bool doNotShow_Warning_Large_Meeting;
        [XmlIgnore]
        private bool doNotShow_Delegate_Schedule;
         
        #endregion

        #region Constructor
        /// <summary>
        /// Private so that Instance stays the only way to obtain the settings.
        /// </summary>
        private Configuration()
        {

        } 
        #endregion

        #region Properties
        /// <summary>
        /// Instance of Configuration
        /// </summary>
        [XmlIgnore]
        public static Configuration Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Property that returns true when at least one property has been changed
        /// </summary>
        [XmlIgnore]
        public bool IsChanged { get; set; }

        // Denotes whether the User has been changed or not
        public bool IsUserChanged { get; set; }

        /// <summary>
        /// Like the other guarded setters, this leaves IsChanged untouched when the same value is
        /// assigned again.
        /// </summary>
        public bool RememberPreference
        {
            set
            {
                if (m_rememberpreference != value)
                {
                    m_rememberpreference = value;                    
                    IsChanged = true;
                }
            }
            get
            {
                return m_rememberpreference;
            }
        }

        /// <summary>
        /// The current user loggedIn in the application
        /// </summary>
        public string User
        {
            set
            {
                if (m_user != value)
                {
                    m_user = value;
                    IsUserChanged = true;
                }
                else
                    IsUserChanged = false;
            }
            get
            {
                return m_user;
            }
        }

        
        /// <summary>
        /// The password of the user
        /// </summary>
        public string Password
        {
            set
            {
                if (m_password != value)
                {
                    m_password = value;                    
                    IsChanged = true;
                }
            }
            get
            {
                return m_password;
            }
        }

        /// <summary>
        /// The user preference (launch on app or web)
        /// </summary>
        public string EndPointPreference
        {
            set
            {
                if (m_preference != value)
                {
                    m_preference = value;
                    IsChanged = true;
                }
            }
            get
            {
                return m_preference;
            }
        }

        /// <summary>
        /// The current security token
        /// </summary>
        public string Token
        {
            set
            {
                if (token != value)
                {
                    token = value;                    
                    IsChanged = true;
                }
            }
            get
            {
                return token;
            }
        }
        

        /// <summary>
        /// The current security REFRESH token 
        /// </summary>
        public string RefreshToken
        {
            set
            {
                if (refresh_token != value)
                {
                    refresh_token = value;                    
                    IsChanged = true;
                }
            }
            get
            {
                return refresh_token;
            }
        }

        /// <summary>
        /// Flag to denote whether the user is logged in or not
        /// </summary>
        public bool LoggedIn
        {
            set
            {
                if (val_loggedIn != value)
                {
                    val_loggedIn = value;                    
                    IsChanged = true;
                }
            }
            get
            {
                return val_loggedIn;
            }
        }

        public string UserId
        {
            set
            {
                if (val_user_id != value)
                {
                    val_user_id = value;
                    IsChanged = true;
                }
            }
            get
            {
                return val_user_id;
            }
        }

        /// <summary>
        /// User full name
        /// </summary>
        [XmlIgnore]
        public string UserFullName { get; set; }

        /// <summary>
        /// Enterprise Id
        /// </summary>
        public long EnterpriseId
        {
            set
            {
                if (val_enterprise_id != value)
                {
                    val_enterprise_id = value;
                    IsChanged = true;
                }
            }
            get
            {
                return val_enterprise_id;
            }
        }

        /// <summary>
        /// Enterprise Name
        /// </summary>
        public string EnterpriseName
        {
            set
            {
                if (val_enterprise_name != value)
                {
                    val_enterprise_name = value;
                    IsChanged = true;
                }
            }
            get
            {
                return val_enterprise_name;
            }
        }

        /// <summary>
        /// A plain auto-property that does not mark IsChanged.
        /// </summary>
        [XmlIgnore]
        // Is the user's Single Invite Feature Fetched?
        public bool SingleInviteFeatureFetched { get; set; }

        /// <summary>
        /// Setting this flag also raises IsChanged, even when only the flag moved.
        /// </summary>
        public bool hasTokenChanged
        {
            set
            {
                if (val_hasTokenChanged != value)
                {
                    val_hasTokenChanged = value;
                    IsChanged = true;
                }
            }
            get
            {
                return val_hasTokenChanged;
            }
        }

        /// <summary>
        /// A network state that is kept here, and a change to it also raises IsChanged.
        /// </summary>
        public bool Connectivity
        {
            set
            {
                if (val_connectivity != value)
                {
                    val_connectivity = value;
                    IsChanged = true;
                }
            }
            get
            {
                return val_connectivity;
            }
        }

        /// <summary>
        /// Flag to denote whether checkbox is chosen during MaxLimit Dialog showing for Large Meeting
        /// </summary>
        public bool DontShow_MaxLimit_LargeMeeting
        {
            set
            {
                if (doNotShow_MaxLimit_Large_Meeting != value)
                {
                    doNotShow_MaxLimit_Large_Meeting = value;
                    IsChanged = true;
                }
            }
            get
            {
                return doNotShow_MaxLimit_Large_Meeting;
            }
        }
        /// <summary>
        /// Flag to denote whether checkbox is chosen during O365 Dialog showing for CMA
        /// </summary>
        public bool DontShow_O365_Upgrade
        {
            set
            {
                if (doNotShow_O365_Upgrade != value)
                {
                    doNotShow_O365_Upgrade = value;
                    IsChanged = true;
                }
            }
            get
            {
                return doNotShow_O365_Upgrade;
            }
        }
        /// <summary>
        /// Flag to denote whether O365 upgrade pitch was done or not
        /// </summary>
        public bool O365UpgradePitch
        {
            set
            {
                if (o365_Upgrade_Pitch != value)
                {
                    o365_Upgrade_Pitch = value;
                    IsChanged = true;
                }
            }
            get
            {
                return o365_Upgrade_Pitch;
            }
        }
        /// <summary>
        /// Flag to denote whether O365 upgrade uninstall was clicked or not
        /// </summary>
        public bool O365Uninstall
        {
            set
            {
                if (o365_Uninstall != value)
                {
                    o365_Uninstall = value;
                    IsChanged = true;
                }
            }
            get
            {
                return o365_Uninstall;
            }
        }

        /// <summary>
        /// Flag to denote whether O365 upgrade continue was clicked or not.
        /// </summary>
        public bool O365Continue
        {
            set
            {
                if (o365_Continue != value)
                {
                    o365_Continue = value;
                    IsChanged = true;
                }
            }
            get
            {
                return o365_Continue;
            }
        }

        /// <summary>
        /// Not change-tracked and never persisted.
        /// </summary>
        [XmlIgnore]
        public int maxParticipantsHardLimit { get; set; }

        /// <summary>
        /// Flag to denote whether checkbox is chosen during Warning Dialog showing for Large Meeting
        /// </summary>
        public bool DontShow_Warning_LargeMeeting
        {
            set
            {
                if (doNotShow_Warning_Large_Meeting != value)
                {
                    doNotShow_Warning_Large_Meeting = value;
                    IsChanged = true;
                }
            }
            get
            {
                return doNotShow_Warning_Large_Meeting;
            }
        }

        public bool DontShow_DelegateSchedule
        {
            set
            {
                if (doNotShow_Delegate_Schedule != value)
                {
                    doNotShow_Delegate_Schedule = value;
                    IsChanged = true;
                }
            }
            get
            {
                return doNotShow_Delegate_Schedule;
            }
        }

        public string DelegatorsToken
        {
            set
            {
                if (m_delegatorstoken != value)
                {
                    m_delegatorstoken = value;
                    IsChanged = true;
                }
            }
            get
            {
                return m_delegatorstoken;
            }
        }

        /// <summary>
        /// Raises IsChanged but is XmlIgnore, so the value itself is not written out.
        /// </summary>
        [XmlIgnore]
        public bool IsPersonalMeeting
        {
            set
            {
                if (m_ispersonalmeeting != value)
                {
                    m_ispersonalmeeting = value;
                    IsChanged = true;
                }
            }
            get
            {
                return m_ispersonalmeeting;
            }
        }

        /// <summary>
        /// Not change-tracked and never persisted.
        /// </summary>
        [XmlIgnore]
        public bool IsAccountLocked { get; set; }
        #endregion
    }
}
