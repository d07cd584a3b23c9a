using System.IO;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Turns an encrypted log into a readable CSV file. Each log line is
    /// "date,level,logger,message" with the message encrypted by Encryption.Encrypt.
    /// </summary>
    public static class DecryptCSV
    {
        /// <summary>
        /// This method decrypts the message of every line of a log file and writes the lines to
        /// folder + destinationName. A line whose last field is not an encrypted message is
        /// copied as it is.
        /// </summary>
        /// <param name="folder">Folder of the log, where the readable file is written</param>
        /// <param name="file">The log file, a full path or a name in folder</param>
        /// <param name="destinationName">Name of the readable file, appended to folder</param>
        public static void DecryptLog(string folder, string file, string destinationName)
        {
            StringBuilder output = new StringBuilder();
            // The logger may still hold the file open for writing.
            using (FileStream stream = new FileStream(Path.Combine(folder, file), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int index = line.LastIndexOf(',');
                    string message = Encryption.Decrypt(line.Substring(index + 1));
                    output.AppendLine(message == null ? line : line.Substring(0, index + 1) + Quote(message));
                }
            }
            File.WriteAllText(folder + destinationName, output.ToString());
        }

        /// <summary>
        /// Quotes a CSV field that holds a comma, a quote or a line break.
        /// </summary>
        private static string Quote(string field)
        {
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return field;
            }
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
