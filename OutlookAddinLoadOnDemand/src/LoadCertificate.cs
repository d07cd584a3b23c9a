using System;
using System.Security.Cryptography.X509Certificates;

namespace OutlookAddinLoadOnDemand
{
   class LoadCertificate
   {
        /// <summary>
        /// Imports config\skinny2.pfx from under file_path into the current user's trusted
        /// publishers; file_path must end with a path separator because the file name is appended
        /// directly.
        /// </summary>
        public void load_certificates(string file_path)
        {
            X509Store x509Store = null;
            try
            {
                Console.WriteLine(file_path);
                // Opens the current user's trusted publisher certificates.
                x509Store = new X509Store(StoreName.TrustedPublisher);

                if (x509Store != null)
                {
                    x509Store.Open(OpenFlags.ReadWrite);

                    X509Certificate2 certificate = new X509Certificate2(file_path + "config\\skinny2.pfx", "PFX_PASSWORD_PLACEHOLDER");

                    // Any failure (missing file, wrong password, store access) is swallowed, so
                    // the caller cannot tell whether the certificate was added.
                    x509Store.Add(certificate);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (x509Store != null)
                {
                    x509Store.Close();
                }
            }
        }
   }
}
