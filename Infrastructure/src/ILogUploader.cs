/*
 * Sends a named log file along with comments and an email address.
 */
namespace Infrastructure
{

    public interface ILogUploader
    {
        void UploadLogs(string filename, string comments, string email, bool deletesourcefile = false);
    }
}
