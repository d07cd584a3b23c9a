/*
 * A single shared view model holds two sets of advanced meeting options, one for a personal
 * meeting id and one for a one-time meeting. It exposes whichever set IsPersonalMeetingId selects
 * as ActiveSettings. Setting IsPersonalMeetingId notifies for itself and the derived NewMeetingId,
 * then swaps ActiveSettings, which sends its own notification. The UpdateSettings command ends in
 * the base class UpdateDone event, which a host window can use to hide itself. Because the class
 * restates INotifyPropertyChanged, bindings that subscribe through the interface get the
 * PropertyChanged declared here, not the base one, so the base RaisePropertyChanged does not reach
 * them.
 */
using System;
using System.ComponentModel;
using RelayCommands;

namespace Presentation
{
    public class ScheduleMeetingSettingsViewModel: ViewModelBase, INotifyPropertyChanged
    {

        #region Members
        
        private Boolean m_enableschedulemeeting = false;
        private Boolean m_enablepersonalmeeting = false;
        private Boolean m_ispersonalmeetingid = false;
        private AdvanceMeetingSettingOptionsViewModel _newmeetingsettings = new AdvanceMeetingSettingOptionsViewModel();
        private AdvanceMeetingSettingOptionsViewModel _personalmeetingsettings = new AdvanceMeetingSettingOptionsViewModel();
        private AdvanceMeetingSettingOptionsViewModel m_activesettings;
        private Boolean m_result = true;


        #endregion

        #region constructor
        /// <summary>
        /// The constructor is private, so Instance is the only object of this class.
        /// </summary>
        private ScheduleMeetingSettingsViewModel()
        {
            // UpdateSettings is still null at this point, so a new RelayCommand is always created;
            // its parameter is passed on but not used.
            UpdateSettings = UpdateSettings ?? new RelayCommand(x => UpdateValues(x));
            _personalmeetingsettings.Text = DefaultPersonalText;
            _newmeetingsettings.Text = "Edit One-Time Meeting settings for this meeting.";

            // Both option sets start with attendee passcode and meeting recording required.
            _personalmeetingsettings.IsAttendeePasscodeRequired = true;
            _personalmeetingsettings.IsMeetingRecordingRequired = true;

            _newmeetingsettings.IsAttendeePasscodeRequired = true;
            _newmeetingsettings.IsMeetingRecordingRequired = true;
        }

        #endregion

        #region Public Definitions
        
        /// <summary>
        /// Initialised once when the class is first used; the field is public and not readonly, so
        /// it can be replaced.
        /// </summary>
        public static ScheduleMeetingSettingsViewModel Instance = new ScheduleMeetingSettingsViewModel();

        #endregion

        #region Events
        public new event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Public Properties

        public Boolean EnableScheduleMeeting 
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

        public Boolean EnablePersonalMeeting 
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
        /// The setter always notifies and reselects ActiveSettings, even when the value is
        /// unchanged. Setting false on a fresh instance is therefore what first fills
        /// ActiveSettings.
        /// </summary>
        public Boolean IsPersonalMeetingId 
        {
            get { return m_ispersonalmeetingid; }
            set 
            { 
                m_ispersonalmeetingid = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsPersonalMeetingId"));
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NewMeetingId"));
                }
                UpdateMeetingSettings(m_ispersonalmeetingid);
            }
        }

        public Boolean NewMeetingId 
        {
            // NewMeetingId has no field or setter; its change notification comes from the
            // IsPersonalMeetingId setter.
            get { return !IsPersonalMeetingId; }
        }

        /// <summary>
        /// ActiveSettings is null until IsPersonalMeetingId has been set at least once.
        /// </summary>
        public AdvanceMeetingSettingOptionsViewModel ActiveSettings
        {
            get { return m_activesettings; }
            set 
            { 
                m_activesettings = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveSettings"));
                }
            }
        }

        /// <summary>
        /// Replacing either option set raises no notification and leaves ActiveSettings pointing at
        /// the earlier object until IsPersonalMeetingId is set again.
        /// </summary>
        public AdvanceMeetingSettingOptionsViewModel NewMeetingSettings
        {
            get { return _newmeetingsettings; }
            set 
            { 
                _newmeetingsettings = value;
            }
        }

        public AdvanceMeetingSettingOptionsViewModel PersonalMeetingSettings
        {
            get { return _personalmeetingsettings; }
            set 
            { 
                _personalmeetingsettings = value;
            }
        }
        public String DefaultPersonalText { get { return "Edit Personal Meeting settings for this meeting."; } }

        #endregion

        #region Commands
        public System.Windows.Input.ICommand UpdateSettings { get; set; }

        #endregion

        #region result
        /// <summary>
        /// Result starts true and has no notification.
        /// </summary>
        public Boolean Result
        {
            get { return m_result; }
            set
            {
                m_result = value;
            }
        }

        #endregion

        #region public methods
        /// <summary>
        /// The argument is ignored; the event's sender is always this view model.
        /// </summary>
        public void UpdateValues(object objs)
        {
            UpdateValueDone(this, new EventArgs());
        }
        #endregion

        #region override methods
        public override void UpdateValueDone(object objs, EventArgs e)
        {
            // Raising UpdateDone here is what lets a host such as MainWindow hide itself.
            base.UpdateValueDone(this, new EventArgs());
        }
        #endregion

        #region private methods

        /// <summary>
        /// With IsPersonal true, ActiveSettings becomes the personal set and the early return skips
        /// the one-time set; with false it falls through to the one-time set.
        /// </summary>
        private void UpdateMeetingSettings(Boolean IsPersonal)
        {
            if (IsPersonal)
            {
                ActiveSettings = _personalmeetingsettings;
                return;
            }
            ActiveSettings = _newmeetingsettings;
        }
        #endregion
    }
}
