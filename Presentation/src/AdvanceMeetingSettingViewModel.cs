/*
 * Keeps one shared view model for advanced meeting settings, holding two option sets, one for the
 * personal meeting and one for one-time meetings, plus flags choosing between modes. The
 * constructor is private, so the static Instance is the one object this class creates; it fills
 * both sets with description texts and required-option flags. Paired flags notify together:
 * IsPersonalMeetingId also raises NewMeetingId, and IsBrowserSalesMode also raises
 * IsDesktopSalesMode, because those are computed negations with no setter of their own. The
 * UpdateSettings command runs UpdateValues, which reaches the base class through UpdateValueDone.
 */
using System;
namespace Presentation
{
    using System.ComponentModel;
    using System.Windows.Input;
    using RelayCommands;
	using Utils;

    public class AdvanceMeetingSettingViewModel : Presentation.ViewModelBase, INotifyPropertyChanged
    {
        #region Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Both option sets are built by field initializers, before the constructor body runs, so
        /// the constructor can expose and configure them.
        /// </summary>
        private AdvanceMeetingSettingOptionsViewModel _personalsetting = new AdvanceMeetingSettingOptionsViewModel();
        private AdvanceMeetingSettingOptionsViewModel _newMeetingSetting = new AdvanceMeetingSettingOptionsViewModel();
        /// <summary>
        /// Starts true; the Result setter stores without raising any notification.
        /// </summary>
        private bool m_result = true;
        private bool m_ispersonalmeetingid = false;
        private bool _isBrowserSalesMode = false;
        private bool _isEnableSalesMode = false;
        private string m_moderatorpasscode;
        private bool m_enableschedulemeeting = false;
        private bool m_enablepersonalmeeting = false;
        public bool IsPersonalMeetingId
        {
            get
            {
                return m_ispersonalmeetingid;
            }
            set
            {
                // Raises a second notification because NewMeetingId is derived from this field;
                // without it a binding to NewMeetingId would keep its old value.
                m_ispersonalmeetingid = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsPersonalMeetingId"));
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NewMeetingId"));
                }
            }
        }
        public bool NewMeetingId
        {
            get
            {
                return !IsPersonalMeetingId;
            }
        }
        
        public bool IsBrowserSalesMode
        {
            get
            {
                return _isBrowserSalesMode;
            }
            set
            {
                // Both names are raised inside one null check, since IsDesktopSalesMode is always
                // the negation of this field.
                _isBrowserSalesMode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsBrowserSalesMode"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDesktopSalesMode"));
                }
            }
        }
        public bool IsDesktopSalesMode
        {
            get
            {
                return !IsBrowserSalesMode;
            }
        }

        public bool IsEnableSalesMode
        {
            get
            {
                return _isEnableSalesMode;
            }
            set
            {
                // Stores without any notification, so bindings are not told of later changes.
                _isEnableSalesMode = value;
            }
        }

        public string ModeratorPasscode 
        {
            get { return m_moderatorpasscode; }
            set
            {
                m_moderatorpasscode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ModeratorPasscode"));
                }
               
            }
        }
        public bool EnableScheduleMeeting
        {
            get { return m_enableschedulemeeting; }
            set
            {
                m_enableschedulemeeting = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnableScheduleMeeting"));
                }
                
            }
        }

        public bool EnablePersonalMeeting 
        {
            get { return m_enablepersonalmeeting; }

            set
            {
                m_enablepersonalmeeting = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnablePersonalMeeting"));
                }
                
            }
        }

        /// <summary>
        /// Evaluated on every read. It is true when a launcher path is found for either
        /// "ralsatix" or "bjnb".
        /// </summary>
        public bool IsAppInstalled
        {
            // Each read calls Utility.GetLauncherPath twice, even when the first lookup already
            // succeeds, and no notification is raised when the answer changes.
            get
            {
                bool isInstalled_IE = (String.IsNullOrEmpty(Utility.GetLauncherPath("ralsatix")) == false);
                bool isInstalled_FF = (String.IsNullOrEmpty(Utility.GetLauncherPath("bjnb")) == false);

                if (isInstalled_IE == true || isInstalled_FF == true)
                {
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Public setters: replacing either set after construction changes only these properties,
        /// while _personalsetting and _newMeetingSetting keep pointing to the objects built at
        /// construction.
        /// </summary>
        public AdvanceMeetingSettingOptionsViewModel PersonalAdvanceMeetingSetting { get; set; }

        public AdvanceMeetingSettingOptionsViewModel NewMeetingSetting { get; set; }

        #endregion

        #region Constructors

        private AdvanceMeetingSettingViewModel()
        {
            // UpdateSettings is still null at this point, so the ?? always creates a new
            // RelayCommand bound to UpdateValues.
            UpdateSettings = UpdateSettings ?? new RelayCommand(UpdateValues);
            PersonalAdvanceMeetingSetting = _personalsetting;
            NewMeetingSetting = _newMeetingSetting;
            PersonalAdvanceMeetingSetting.Text = "This is a permanent meeting that you can join instantly. You can share the URL or ID with others you meet frequently.";
            NewMeetingSetting.Text = "One-Time Meetings create a unique single use URL and ID.";
            // IsMeetingRecordingRequired is set only on the personal set, so the one-time set
            // keeps its default of false.
            _personalsetting.IsAttendeePasscodeRequired = true;
            _personalsetting.IsMeetingRecordingRequired = true;
            _newMeetingSetting.IsAttendeePasscodeRequired = true;
        }

        #endregion
        /// <summary>
        /// Static initialization runs the private constructor once; the field is public and not
        /// readonly, so it can be reassigned.
        /// </summary>
        public static AdvanceMeetingSettingViewModel Instance = new AdvanceMeetingSettingViewModel();

        public ICommand UpdateSettings { get; set; }
        public bool Result
        {
            get
            {
                return m_result;
            }
            set
            {
                m_result = value;
            }
        }

        #region Methods

        /// <summary>
        /// Command handler; the command argument is ignored.
        /// </summary>
        public void UpdateValues(object objs)
        {
            this.UpdateValueDone(this, new EventArgs());
        }

        public override void UpdateValueDone(object objs, EventArgs e)
        {
            // Passes this and a new EventArgs to the base rather than the received sender and
            // arguments.
            base.UpdateValueDone(this, new EventArgs());
        }

        #endregion
    }
}
