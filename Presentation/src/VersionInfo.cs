/*
 * Supplies version data for display: ProductVersion comes from Settings.VersionInfo and
 * WhatsNewText is loaded from a text file in the application folder. The static Instance is one
 * shared object, though the public constructor allows more to be made. The Close command runs
 * UpdateValues, which reaches the base UpdateValueDone with this object as sender.
 */
using System;
namespace Presentation
{
    using Infrastructure;
	using Infrastructure.Model;
    using RelayCommands;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    public class VersionInfo : Presentation.ViewModelBase
    {
        public static VersionInfo Instance = new VersionInfo();
        private string prod_ver;
        private string text;
        private string _name;
        public bool Send_Error_Logs { get; private set; }

        public VersionInfo()
        {
            Close = Close ?? new RelayCommand(UpdateValues);
        }

        public string ProductVersion
        {
            // Read from Settings.VersionInfo on every get.
            get { return Settings.VersionInfo; }
            set { prod_ver = "Default_Text"; RaisePropertyChanged("ProductVersion"); }
        }

        public string ReadWhatsNewText()
        {
            // Starts empty, so the method returns an empty string when the file is missing or any
            // exception occurs, since the catch discards the error.
            string path, rtf_contents = "";
            try
            {
                // BaseDirectory is the application folder; the file name is appended to it
                // directly.
                path = AppDomain.CurrentDomain.BaseDirectory + @"WhatsNew.txt";
                if (System.IO.File.Exists(@"" + path))
                {
                    byte[] rtf_buffer = System.IO.File.ReadAllBytes(@"" + path);
                    System.IO.StreamReader sr = new System.IO.StreamReader(@"" + path);
                    rtf_contents = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception e) { }
            return rtf_contents;

        }

        public string WhatsNewText
        {
            // Reads the file from disk on every get, so the result reflects the file's current
            // contents.
            get { return ReadWhatsNewText(); }
            set { text = "Default_Text"; RaisePropertyChanged("WhatsNewText"); }
        }

        public ICommand Close { get; set; }
        public ICommand Navigate { get; set; }
        public ICommand SendErrorLogs { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }

            set
            {
                // Assigning an equal value raises nothing.
                if (value != _name)
                {
                    _name = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        public void UpdateValues(object objs)
        {
            this.UpdateValueDone(this, new EventArgs());
        }

        public event EventHandler SendLogs_Event;
        public override void UpdateValueDone(object objs, EventArgs e)
        {
            // Passes this and a new EventArgs to the base rather than the received sender and
            // arguments.
            base.UpdateValueDone(this, new EventArgs());
        }
    }
} 
