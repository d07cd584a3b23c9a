using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using Presentation;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The dialogs' view models that load without WPF: the meeting settings options and the sign-in.
    /// </summary>
    public class PresentationTests
    {
        /// <summary>
        /// Only changes raised after this call are recorded.
        /// </summary>
        static List<string> Changes(INotifyPropertyChanged model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void TurningEncryptionOffTurnsTelephoneParticipantsOff()
        {
            var options = new AdvanceMeetingSettingOptionsViewModel { Encrypt = true, AllowTelephoneParticipant = true };
            // Setting Encrypt to true again leaves telephone participants on; only turning it off
            // clears them.
            options.Encrypt = true;
            Assert.True(options.AllowTelephoneParticipant);
            options.Encrypt = false;
            Assert.False(options.AllowTelephoneParticipant);
        }

        [Fact]
        public void MeetingTypeSelectsTheOptionsShown()
        {
            // Instance is shared between tests, so the test sets each value it checks.
            var model = ScheduleMeetingSettingsViewModel.Instance;
            model.IsPersonalMeetingId = true;
            Assert.Same(model.PersonalMeetingSettings, model.ActiveSettings);
            model.IsPersonalMeetingId = false;
            Assert.Same(model.NewMeetingSettings, model.ActiveSettings);
        }

        [Fact]
        public void SignInRequiresAPassword()
        {
            var model = new AuthenticationViewModel();
            var names = Changes(model);
            Assert.Equal("Password is required!", model["SecurePassword"]);
            Assert.False(model.IsValidSave);
            // Only the validation was read since subscribing, so reading it is what announces
            // IsValidSave.
            Assert.Contains("IsValidSave", names);

            // An empty password counts as missing.
            model.SecurePassword = new SecureString();
            Assert.Equal("Password is required!", model["SecurePassword"]);

            var password = new SecureString();
            password.AppendChar('x');
            model.SecurePassword = password;
            Assert.Equal(string.Empty, model["SecurePassword"]);
            Assert.Equal(string.Empty, model.Error);
            Assert.True(model.IsValidSave);
        }

        [Fact]
        public void AccountLockIsAnnouncedToBindings()
        {
            var model = new AuthenticationViewModel();
            var names = Changes(model);
            model.IsAccountLocked = true;
            Assert.Contains("IsAccountLocked", names);
        }

        [Fact]
        public void ChangeUserIsToldApartFromSignIn()
        {
            var model = new AuthenticationViewModel();
            int done = 0;
            model.UpdateDone += (s, e) => done++;
            // Both commands raise UpdateDone; only ChangeUserName marks the user change.
            model.UpdateUserName.Execute(null);
            Assert.False(model.IsUserChangeClicked);
            model.ChangeUserName.Execute(null);
            Assert.True(model.IsUserChangeClicked);
            Assert.Equal(2, done);
        }
    }
}
