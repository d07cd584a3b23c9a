/*
 * Holds one set of advanced meeting options as bindable properties: a description text plus a
 * series of boolean switches, each backed by a private field. Every notifying setter stores the
 * value and then raises PropertyChanged with the property's own name, even when the value is
 * unchanged. Encrypt is the one setter with a side effect: setting it to false first clears
 * AllowTelephoneParticipant, which raises that property's notification before the Encrypt one. The
 * Is...Required flags and IsModeratorOptionEnabled are plain auto-properties, so later changes to
 * them raise no notification.
 */
namespace Presentation
{
using RelayCommands;
using Infrastructure.Model;
using System.ComponentModel;

    public class AdvanceMeetingSettingOptionsViewModel : INotifyPropertyChanged 
    {
        #region Members

        /// <summary>
        /// No initializer, so Text is null until something assigns it.
        /// </summary>
        private string m_text;
        /// <summary>
        /// All option fields start false except m_showsettings, which starts true, so a freshly
        /// built instance has ShowSettings on and every other switch off.
        /// </summary>
        private bool m_attendeepasscode = false;
        private bool m_showsettings = true;
        private bool m_videofit = false;
        private bool m_moderatorless = false;
        private bool m_showallattendeeininvite = false;
        private bool m_meetingrecording = false;
        private bool m_muteonentry = false;
        private bool m_disallowchat = false;
        private bool m_encrypt = false;
        private bool m_silententry = false;
        private bool m_allowtelephoneparticipant = false;
        public string Text 
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
                // The null check skips raising when no handler is attached; the same
                // check-then-raise pattern repeats in every notifying setter below.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                }
            }
        }

        public bool AddAttendeePasscode 
        {
            get
            {
                return m_attendeepasscode;
            }
            set
            {
                m_attendeepasscode = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AddAttendeePasscode"));
                }
            }
        }

        public bool VideoBestFit 
        {
            get
            {
                return m_videofit;
            }
            set
            {
                m_videofit = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("VideoBestFit"));
                }
            }
        }
        public bool ModeratorLess 
        {
            get
            {
                return m_moderatorless;
            }
            set
            {
                m_moderatorless = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ModeratorLess"));
                }
            }
        }
        public bool ShowAllAttendeesInMeetingInvite 
        { 
            get
            {
                return m_showallattendeeininvite;
            }
            set
            {
                m_showallattendeeininvite = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowAllAttendeesInMeetingInvite"));
                }
            }
        }
        public bool MeetingRecording 
        { 
            get
            {
                return m_meetingrecording;
            }
            set
            {
                m_meetingrecording = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("MeetingRecording"));
                }
            }
        }
        public bool MuteOnEntry 
        { 
            get 
            {
                return m_muteonentry;
            }
            set
            {
                m_muteonentry = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("MuteOnEntry"));
                }
            }
        }
        public bool DisallowChat 
        { 
            get 
            { 
                return m_disallowchat; 
            } 
            set 
            { 
                m_disallowchat = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisallowChat"));
                }
            } 
        }
        public bool Encrypt 
        { 
            get 
            { 
                return m_encrypt;
            } 
            set 
            {
                m_encrypt = value;
                // Turning encryption off forces telephone participants off, while turning it on
                // leaves AllowTelephoneParticipant as it is. Example: with both true, setting
                // Encrypt to false raises AllowTelephoneParticipant first, then Encrypt, and
                // leaves both false.
                if (!m_encrypt)
                {
                    AllowTelephoneParticipant = false;
                }
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Encrypt"));
                }
            } 
        }
        public bool SilentEntry 
        { 
            get 
            {
                return m_silententry;
            } 
            set 
            {
                m_silententry = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SilentEntry"));
                }
            }
        }
        public bool AllowTelephoneParticipant 
        { 
            get 
            {
                return m_allowtelephoneparticipant;
            } 
            set 
            {
                // This setter does not consult Encrypt; the only link between the two runs from
                // the Encrypt setter to this one.
                m_allowtelephoneparticipant = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowTelephoneParticipant"));
                }
            }
        }

        /// <summary>
        /// Plain auto-properties with no notification; the meeting-setting view model assigns the
        /// two Required flags in its constructor.
        /// </summary>
        public bool IsAttendeePasscodeRequired { get; set; }
        public bool IsMeetingRecordingRequired { get; set; }
        /// <summary>
        /// Starts true because m_showsettings is initialised to true.
        /// </summary>
        public bool ShowSettings
        {
            get { return m_showsettings; }
            set 
            {
                m_showsettings = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowSettings"));
                }
            }
        }
        /// <summary>
        /// No notification and no initializer, so it reads false until assigned.
        /// </summary>
        public bool IsModeratorOptionEnabled { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Empty because the field initializers supply every starting value.
        /// </summary>
        public AdvanceMeetingSettingOptionsViewModel()
        {
        }

        #endregion


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised synchronously from each notifying setter, on the thread that performs the
        /// assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
