/*
 * Exposes certificate handling to COM clients through ICert: it reads a password-protected
 * certificate file's serial number, imports the file into the current user's personal store, and
 * checks that store for a serial. The serial string returned by GetCertificateSerial is the form
 * FindCertificate searches for.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'X509Store' is unsupported on: 'ios', 'maccatalyst', 'tvos'

namespace CertUtils
{
    /// <summary>
    /// The interface is IUnknown-based with a fixed GUID, so unmanaged callers bind by vtable slot,
    /// and reordering members changes that layout.
    /// </summary>
    [ComVisible(true)]
    [Guid("FC5F0EE5-8E39-4C38-ACE1-60B1BC6BC542")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICert
    {
        bool InstallCertificate([MarshalAs(UnmanagedType.LPWStr)] string fileName,
                                [MarshalAs(UnmanagedType.LPWStr)] string password);
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetCertificateSerial([MarshalAs(UnmanagedType.LPWStr)] string fileName,
                                    [MarshalAs(UnmanagedType.LPWStr)] string password);
        bool FindCertificate([MarshalAs(UnmanagedType.LPWStr)] string serial);
    }

    public class Cert : ICert
    {
        public string GetCertificateSerial(string fileName, string password)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(fileName, password);

                string result = cert.SerialNumber;
                cert.Dispose();

                return result;
            }
            catch
            {
                // Any failure, such as a missing file or a wrong password, yields an empty string
                // instead of an exception.
                return "";
            }
        }

        public bool InstallCertificate(string fileName, string password)
        {
            try
            {
                // PersistKeySet keeps the private key stored after this object is disposed, so the
                // installed certificate stays usable.
                X509Certificate2 cert = new X509Certificate2(fileName, password, X509KeyStorageFlags.PersistKeySet);

                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                    store.Close();
                }

                cert.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool FindCertificate(string serial)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // Passing false for validOnly matches certificates regardless of expiry or chain
                // trust. Unlike the other methods, exceptions here are not caught.
                bool found = store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false).Count > 0;
                store.Close();

                return found;
            }
        }
    }
}
