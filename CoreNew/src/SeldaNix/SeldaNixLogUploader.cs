namespace CoreNew.SeldaNix
{
    using System;
    using System.IO;
    using Infrastructure;
    using System.Threading;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Collections.Specialized;
    using Utils;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Log Uploader for SeldaNix
    /// </summary>
    public class SeldaNixLogUploader : ILogUploader
    {
        /// <summary>
        /// Logger object.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// file upload path
        /// </summary>
        private const string uploadpath = "https://logupload.example/put-handler.php";

        /// <summary>
        /// project type
        /// </summary>
        private const string projecttype = "Arrow";

        /// <summary>
        /// lock object
        /// </summary>
        private static readonly object _syncObject = new object();

        /// <summary>
        /// email
        /// </summary>
        private readonly string Email = string.Empty;

        /// <summary>
        /// Constructor for SeldaNix Log Uploader
        /// </summary>
        /// <param name="_email"></param>
        public SeldaNixLogUploader(string _email)
        {
            this.Email = _email;
        }

        /// <summary>
        /// function to upload the file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <param name="email"></param>
        /// <param name="timestamp"></param>
        /// <param name="isFile"></param>
        private void UploadFile(string path, string filename, string email, string timestamp, bool isFile = true)
        {
            //generating upload url
            UriBuilder b = new UriBuilder(SeldaNixLogUploader.uploadpath);
            NameValueCollection nvc = new NameValueCollection();
            nvc["type"] = SeldaNixLogUploader.projecttype;
            nvc["filename"] = filename;
            nvc["timestamp"] = timestamp;
            nvc["email"] = email;
            // Query values are joined without URL encoding, so an '&' or '=' in the file name,
            // timestamp or email changes the query.
            b.Query = string.Join("&", nvc.AllKeys.Select(key => string.Format("{0}={1}", key, nvc[key])));

            //uploading the content
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // The proxy uses the logged-on user's network credentials.
                client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                //for tls1.2
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                if (isFile)
                {
                    // The file is sent with PUT. In the else branch, the comment text itself is
                    // sent as the body, and "path" holds that text.
                    client.UploadFile(b.Uri, "PUT", path);
                }
                else
                {
                    client.UploadString(b.Uri, path);
                }
            }
        }

        /// <summary>
        /// Uploads the Logs
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="comments"></param>
        /// <param name="email"></param>
        /// <param name="deletesourcefile"></param>
        public void UploadLogs(string filename, string comments, string email, bool deletesourcefile = false)
        {
            try
            {
                // TryEnter does not wait. If another call is starting an upload, this call does
                // nothing. The lock is released when this method ends.
                if (Monitor.TryEnter(SeldaNixLogUploader._syncObject))
                {
                    //Get the Folder path
                    string folderpath = Path.GetDirectoryName(filename);
                    //check if the folder exists. If not do nothing.
                    if (!Directory.Exists(folderpath))
                    {
                        return;
                    }
                    //Generating Destination filename
                    string destinationfilename = "\\Debug_" + Utility.DateTimeToLong(DateTime.Now) + ".csv";
                    string decryptedfile = folderpath + destinationfilename;

                    Task task = new Task(() =>
                        {
                           
                            string uploadfilepath = filename;
                            //decrypting the source file
                            DecryptCSV.DecryptLog(folderpath, filename, destinationfilename);
                            // When decryption produced a file, that copy is uploaded and marked
                            // for deletion. Otherwise the raw source file is uploaded.
                            if (File.Exists(folderpath + destinationfilename))
                            {
                                uploadfilepath = folderpath + destinationfilename;
                                deletesourcefile = true;
                            }
                            //preparing the file name for the log
                            string timestamp = Utility.DateTimeToLong(DateTime.Now).ToString();
                            string uploadfilename = "Debug_" + timestamp;
                            string uploademail = string.IsNullOrEmpty(email) ? this.Email : email;
                            this.UploadFile(uploadfilepath, uploadfilename, uploademail, timestamp);
                            //Preapring the file name for comments
                            this.UploadFile(comments, "comment.txt", uploademail, timestamp, false);
                            //delete the source file
                            if (deletesourcefile)
                            {
                                // Only the decrypted copy is deleted, never the source file named
                                // by filename.
                                File.Delete(decryptedfile);
                            }
                        });

                    //Upload it in a new task and do cleanup(delete the source) upon completion.
                    //run the logupload in new thread
                    task.Start();
                    // Exceptions inside the started task are not caught by the block below, so
                    // they are logged here.
                    task.ContinueWith(t => Logger.Error("Unable to upload logs", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unable to upload logs",ex);
            }
            finally
            {
                if (Monitor.IsEntered(SeldaNixLogUploader._syncObject))
                {
                    Monitor.Exit(SeldaNixLogUploader._syncObject);
                }
            }
        }
    }
}
