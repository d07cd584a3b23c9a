/*
 * Backs an About screen: it exposes the version text and a fixed license address, and wires the
 * Close, Navigate and SendErrorLogs commands to handlers on the same instance. Close and a
 * send-logs request both end in UpdateValueDone, which hands off to the base class with this
 * instance as sender. Sending logs also sets a flag and raises SendLogs_Event for any listeners. A
 * static helper separately reads a text file beside the executable and shows it in a modal Windows
 * Forms window.
 */
using RelayCommands;
using System;
using System.Windows.Input;
using System.Diagnostics;
using Infrastructure.Model;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


namespace Presentation
{
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// Built once when the type is first used; the public constructor still allows more
        /// instances, each with its own commands and flag.
        /// </summary>
        public static AboutViewModel Instance = new AboutViewModel();

        public bool Send_Error_Logs { get; private set; }
        public AboutViewModel()
        {
            // The command properties have no initializer, so they are null here and the
            // null-coalescing always builds a new RelayCommand with no can-execute check.
            this.Close = Close ?? new RelayCommand(this.UpdateValues, null);
            this.Navigate = Navigate ?? new RelayCommand(this.NavigateUrl, null);
            this.SendErrorLogs = this.SendErrorLogs ?? new RelayCommand(this.SendLogs, null);
        }

        public string ProductVersion
        {
            get
            {
                return Infrastructure.Model.Settings.VersionInfo;
            }
        }
        public string EulaUrl
        {
            get
            {
                return "https://www.vendor.example/site/desktop-eula?ll=en";
            }
        }

        public ICommand Close { get; set; }
        public ICommand Navigate { get; set; }

        public ICommand SendErrorLogs { get; set; }

        public event System.EventHandler SendLogs_Event;

        /// <summary>
        /// The flag is set even when nobody listens. Only with at least one subscriber does it call
        /// UpdateValueDone and then raise SendLogs_Event, in that order, so handlers run after the
        /// completion step.
        /// </summary>
        public void SendLogs(object objs)
        {
            this.Send_Error_Logs = true;
            if (null != SendLogs_Event)
            {
                UpdateValueDone(this, new EventArgs());
                SendLogs_Event(this, new EventArgs());
            }
        }
        
        #region What's New Handling

        /// <summary>
        /// Blocks until the user closes the window. If WhatsNew.txt is missing or reading it
        /// throws, the inner catch still lets an empty, default-sized form appear; an exception
        /// anywhere else is swallowed by the outer catch.
        /// </summary>
        public static void DisplayWhatsNewDialog(bool val)
        {
            try
            {
                using (Form form = new Form())
                {
                    form.Text = "What's New";

                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "WhatsNew.txt";
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            StreamReader r = new StreamReader(filePath);
                            String line = r.ReadToEnd();
                            r.Close();

                            RichTextBox richTextBox = new RichTextBox();
                            richTextBox.ReadOnly = true;
                            richTextBox.SelectionBullet = false;
                            richTextBox.BulletIndent = 10;
                            richTextBox.Text = line;
                            richTextBox.Font = new Font("Courier", 10, FontStyle.Regular);
                            richTextBox.SelectionLength = 0;
                            richTextBox.Dock = DockStyle.Fill;
                            richTextBox.Left = 40;
                            form.Controls.Add(richTextBox);
                            form.PerformLayout();
                            form.FormBorderStyle = FormBorderStyle.FixedSingle;
                            form.Height = 600;
                            form.Width = 1000;
                            form.StartPosition = FormStartPosition.CenterScreen;
                        }
                    }
                    catch (Exception exp)
                    {

                    }
                    // Modal; when it closes, the using block disposes the form and the controls
                    // added to it.
                    form.ShowDialog();
                }
            }
            catch (Exception exp)
            {

            }
        }
        #endregion

        #region Handlers
        public void NavigateUrl(object objs)
        {
            try
            {
                // Hands the license address to the shell, which normally opens it in the default
                // browser; any failure is ignored.
                System.Diagnostics.Process.Start(EulaUrl);
            }
            catch
            {
            }
        }

        public void UpdateValues(object objs)
        {
            UpdateValueDone(this, new EventArgs());
        }

        /// <summary>
        /// Ignores the arguments it is given and always passes this instance and a fresh EventArgs
        /// to the base.
        /// </summary>
        public override void UpdateValueDone(object objs, EventArgs e)
        {
            base.UpdateValueDone(this, new EventArgs());
        }
        #endregion
    }
}
