/*
 * Stores the user's Configuration as an encrypted XML file under the roaming application data
 * folder. Save serializes the object with XmlSerializer, protects the text with Windows DPAPI
 * under the current user plus a fixed entropy string, and writes it as base64; Get reverses those
 * steps. Any failure while loading is treated as a corrupt file: Get calls Delete, which also
 * clears the sign-in state in Configuration.Instance, and then returns null. Decryption works only
 * under the Windows user account that wrote the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Infrastructure.Model;

namespace Infrastructure
{
    public class SeldaNixRepository : IRepository
    {
        /// <summary>
        /// Relative to ApplicationData. The full path is built by plain concatenation, so the
        /// leading backslash is required.
        /// </summary>
        private const string CONFIGPATH = "\\SeldaNix\\Outlook Addin\\config\\settings";
        private const string CONFIGFOLDER = "\\SeldaNix\\Outlook Addin\\config\\";
        private const string CONFIGERROR = "Config file might have been tampered with or corrupted. Deleting";
        private const string CRYPTERROR = "Data was not {0}. An error occurred";
        private const string CONFIGLOCATEINFO = "found config file , now validating....";
        private const string CONFIGSAVE = "saving the config file....";
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Passed to DPAPI as entropy. Encrypt and Decrypt must use the same string, or Unprotect
        /// fails and the stored file can no longer be read.
        /// </summary>
        private static string ENTROPYSTR = "#%%%^^%$^$#%$^8^%^#^($^%#%^#%$#%&*%&*%^*^99aa";

        /// <summary>
        /// Returns null, the default for a class, when no config file exists.
        /// </summary>
        public T Get<T>() where T : class
        {
            try
            {
                T objT = default(T);
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CONFIGPATH))
                {
                    Logger.Info(CONFIGLOCATEINFO);
                    // If Decrypt returns null, StringReader throws ArgumentNullException. That
                    // lands in the catch below, just like a deserialization error.
                    var plainText = Decrypt(File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CONFIGPATH), ENTROPYSTR);
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    using (TextReader textReader = new StringReader(plainText))
                    {
                        objT = (T)xmlSerializer.Deserialize(textReader);
                    }
                }
                return objT;
            }
            catch (Exception ex)
            {
                // Any load failure signs the user out and deletes the file, so the next load
                // starts from an empty configuration.
                Configuration.Instance.LoggedIn = false;
                Logger.Error(Resources.LogExcGetConfigDetails, ex);
                Logger.Error(CONFIGERROR);
                Delete();
                return default(T);
            }
        }

        public bool Save<T>(T obj) where T : class
        {
            try
            {
                Logger.Info(CONFIGSAVE);
                // Only a Configuration with IsChanged set is written. Any other T, or an unchanged
                // configuration, returns true without touching the disk.
                var dataClass = obj as Configuration;
                if (dataClass != null && dataClass.IsChanged)
                {
                    StringWriter stringWriter = new StringWriter();
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    xmlSerializer.Serialize(stringWriter, obj);
                    var cypherText = Encrypt(stringWriter.ToString(), ENTROPYSTR);
                    string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CONFIGFOLDER;
                    // Creates the config folder on the first save; CreateDirectory also creates
                    // any missing parent folders.
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CONFIGPATH, cypherText);
                    // The flag is cleared only once the file is written, so a failed save is tried
                    // again by the next Save call.
                    dataClass.IsChanged = false;
                    Logger.Info(Resources.LogSaveConfigDetails);
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors from serializing, encrypting or writing are logged and reported as false.
                Logger.Error(Resources.LogExcSaveConfigDetails, ex);
                return false;
            }
        }

        /// <summary>
        /// Also called by Get when the file is corrupt. After removing the file, it resets the
        /// credentials, enterprise details and per-user prompt flags on the shared Configuration
        /// instance, and marks the user as changed.
        /// </summary>
        public void Delete()
        {
            try
            {
                var configFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CONFIGPATH;
                // A missing file is not an error; the in-memory reset below runs either way.
                if (System.IO.File.Exists(configFilePath))
                    System.IO.File.Delete(configFilePath);
                Logger.Info(Resources.LogDeleteConfig);
                Configuration.Instance.IsUserChanged = true;
                Configuration.Instance.RememberPreference = false;
                Configuration.Instance.Token =
                    Configuration.Instance.User =
                    Configuration.Instance.Password =
                    Configuration.Instance.UserId = null;
                Configuration.Instance.EnterpriseId = 0L;
                Configuration.Instance.EnterpriseName = null;
                Configuration.Instance.DontShow_MaxLimit_LargeMeeting = false;
                Configuration.Instance.DontShow_O365_Upgrade = false;
                Configuration.Instance.DontShow_Warning_LargeMeeting = false;
                Configuration.Instance.DontShow_DelegateSchedule = false;
                Configuration.Instance.SingleInviteFeatureFetched = false;
                Configuration.Instance.O365UpgradePitch = false;
                Configuration.Instance.O365Uninstall = false;
                Configuration.Instance.O365Continue = false;
                Configuration.Instance.maxParticipantsHardLimit = 0;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcDeleteConfigDetails, ex);
            }
        }
        /// <summary>
        /// This method encrypts the input  text using the specified Key
        /// </summary>
        /// <param name="InputText"></param>
        /// <param name="KeyString"></param>
        /// <returns></returns>
        static string Encrypt(string InputText, string KeyString)
        {
            Byte[] plainTextBuffer;
            Byte[] cipherTextBuffer;

            try
            {
                // The key string becomes DPAPI entropy through GetBytes. The text is UTF-8
                // encoded, protected under the current user's key, and returned as base64 so it
                // can be written as text.
                Byte[] entropyBuffer = GetBytes(KeyString);
                plainTextBuffer = Encoding.UTF8.GetBytes(InputText);
                cipherTextBuffer = ProtectedData.Protect(plainTextBuffer, entropyBuffer, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(cipherTextBuffer);
            }
            catch (CryptographicException e)
            {
                // A failure goes to the console and is rethrown, so Save writes no empty file
                // and returns false.
                Console.WriteLine(string.Format(CRYPTERROR, "encrypted"));
                Console.WriteLine(e.ToString());
                throw;
            }
        }
        /// <summary>
        /// This method decrypts the input  text using the specified key
        /// </summary>
        /// <param name="InputText"></param>
        /// <param name="KeyString"></param>
        /// <returns></returns>
        static string Decrypt(string InputText, string KeyString)
        {

            // Empty file contents give null, which Get then treats as a failure.
            if (string.IsNullOrEmpty(InputText) || string.IsNullOrEmpty(KeyString))
            {
                return null;
            }
            try
            {
                // Text that is not valid base64 throws FormatException. It is not caught here and
                // reaches Get's handler.
                Byte[] cipherTextBuffer = Convert.FromBase64String(InputText);
                Byte[] entropyBuffer = GetBytes(KeyString);
                Byte[] plainTextBuffer = ProtectedData.Unprotect(cipherTextBuffer, entropyBuffer, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainTextBuffer);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(string.Format(CRYPTERROR, "decrypted"));
                Console.WriteLine(e.ToString());
                // A different user, different entropy or altered data all land here and yield
                // null.
                return null;
            }
        }
        /// <summary>
        /// To get the bytes from the input string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units, two bytes each. On little-endian machines "ab"
            // becomes 61 00 62 00, unlike the UTF-8 encoding used for the text itself.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }


    }

    /// <summary>
    /// Queue item passed from NLogLogger callers to its worker: the level, the target logger and
    /// the message before encryption.
    /// </summary>
    internal class LoggerInfo
    {
        public NLog.LogLevel LogType { get; set; }
        public NLog.ILogger Logger { get; set; }
        public string Message { get; set; }
    }
}
