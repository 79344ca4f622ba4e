using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Windows.Forms;

namespace co.com.lorvoro.keystore
{
    [Serializable]
    public class CertificateManagement
    {
        private String currentStoreName;
        private X509Store currentStore;

        /// <summary>
        /// Creates a new X.509 Store Manager.
        /// </summary>
        /// <param name="currentStore">Store name.</param>
        /// <exception cref="System.ArgumentException">
        /// The store name specified in <paramref name="currentStore"/> is not a member of
        /// the System.Security.Cryptography.X509Certificates.StoreName enumeration.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// The user does not have the appropriate Code Access Security (CAS) permissions.
        /// </exception>
        public CertificateManagement(string currentStore)
        {            
            try
            {
                currentStoreName = currentStore;
                // OpenExistingOnly makes an unknown store name fail with CryptographicException
                // instead of creating a new store.
                this.currentStore = new X509Store(currentStoreName, StoreLocation.CurrentUser);
                this.currentStore.Open(OpenFlags.OpenExistingOnly);
            }
            catch (System.Security.Cryptography.CryptographicException cce)
            {
                throw cce;
            }
            catch (SecurityException se)
            {
                throw se;
            }
            catch (System.ArgumentException ae)
            {
                throw ae;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a X.509 Store Manager.
        /// </summary>
        public CertificateManagement()
        {
            try
            {
                // CurrentStoreName is left empty even though the constructor below opens the
                // current user's personal ("My") store.
                currentStoreName = "";
                currentStore = new X509Store(StoreLocation.CurrentUser);
                currentStore.Open(OpenFlags.OpenExistingOnly);
            }
            catch (System.Security.Cryptography.CryptographicException cce)
            {
                throw cce;
            }
            catch (SecurityException se)
            {
                throw se;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Displays a form with a collection of X.509 certificates ucrrently loaded in the associated
        /// System.Security.Cryptography.X509Certificates.X509Store.
        /// </summary>
        /// <returns>The selected X.509 certificate.</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">
        /// There was an error with a cryptographic operation.
        /// </exception>
        public X509Certificate2 selectCertificate()
        {
            try
            {
                X509Certificate2Collection storedCerts = currentStore.Certificates;
                // Keeps only certificates whose validity period contains the current local time.
                // validOnly is false, so no chain check happens here; Verify does it below.
                X509Certificate2Collection foundCerts = storedCerts.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                // Shows a modal Windows Forms dialog, so this must run where UI is allowed.
                // SingleSelection returns at most one certificate, and cancelling returns an empty
                // collection.
                X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(foundCerts, "Seleccione un Certificado", "Seleccione un certificado de la lista", X509SelectionFlag.SingleSelection);
                // Cancelling the dialog and finding no valid certificates both reach this same
                // message.
                if (scollection.Count == 0)
                {
                    throw new Exception("No hay certificados en el store de windows.");
                }
                X509Certificate2 selectedCert = scollection[0];

                // Verify runs chain validation under the default policy, which may need network
                // access for revocation checks and can be slow.
                if (!selectedCert.Verify())
                {
                    throw new Exception("El certificado no se ha validado con exito.");
                }

                // Checked after validity, so an invalid certificate reports the validation error
                // even when it also lacks a private key.
                if (!selectedCert.HasPrivateKey)
                {
                    throw new Exception("El certificado digital de firma seleccionado no presenta una llave privada.");
                }

                return selectedCert;
            }
            catch (ArgumentNullException ane)
            {
                throw ane;
            }
            catch (ArgumentException ae)
            {
                throw ae;
            }
            catch (CryptographicException ce)
            {
                throw ce;
            }
        }

        /// <summary>
        /// Selects a X.509 certificate by its subject DN.
        /// </summary>
        /// <param name="subject">X.509 certificate subject DN.</param>
        /// <returns>Selected X.509 certificate.</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">
        /// There was an error with a cryptographic operation.
        /// </exception>
        public X509Certificate2 selectCertificate(String subject)
        {
            try
            {
                X509Certificate2Collection storedCerts = currentStore.Certificates;
                // Exact, case-sensitive match against Subject as Windows formats it, e.g.
                // "CN=Name, O=Org, C=CO". The first match wins, and unlike the dialog overload
                // there is no check of validity dates, chain or private key.
                foreach (X509Certificate2 cert in storedCerts)
                {
                    if (cert.Subject.Equals(subject))
                    {
                        return cert;
                    }
                }

                // Plain Exception, so it passes the CryptographicException handler and reaches the
                // caller unchanged.
                throw new Exception("No se encontró el certificado digital especificado.");
            }
            catch (CryptographicException ce)
            {
                throw ce;
            }
        }

        /// <summary>
        /// Displays the properties of the passed X.509 certificate.
        /// </summary>
        /// <param name="certificateToDisplay">X.509 certificate to be displayed.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The wrapperOwner parameter does not assign a value for the m_hwndParent field of the CRYPTUI_VIEWCERTIFICATESTRUCT structure, or the m_hwndParent field is set to a value other than null or IntPtr.Zero.
        /// </exception>
        /// <exception cref="System.Security.Cryptography.CryptographicException">
        /// There was an error with a cryptographic operation.
        /// </exception>
        public void displayCertificate(X509Certificate2 certificateToDisplay)
        {
            try
            {
                // Opens a modal dialog and returns only after the user closes it.
                X509Certificate2UI.DisplayCertificate(certificateToDisplay);
            }
            catch (ArgumentNullException ane)
            {
                throw ane;
            }
            catch (CryptographicException ce)
            {
                throw ce;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a signer's X.509 certificate with its public key from a X.509 PKCS#12 file..
        /// </summary>
        /// <param name="pkcs12CertificatePath">X.509 PKCS#12 file path.</param>
        /// <param name="pkcs12CertificatePassword">Password for accessing the information in the PKCS#12 file.</param>
        /// <returns>Signer's X.509 certificate from the PKCS#12 file.</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">
        /// There was an error with a cryptographic operation.
        /// </exception>
        public static X509Certificate2 loadPKCS12SignerCertificate(String pkcs12CertificatePath, SecureString pkcs12CertificatePassword)
        {
            try
            {
                // Uses default key storage flags. HasPrivateKey is not checked, so callers must
                // confirm the file held a key before signing.
                return new X509Certificate2(pkcs12CertificatePath, pkcs12CertificatePassword);
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                throw ce;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a signer's X.509 certificate with its public key from a byte array representation of a X.509 PKCS#12 file.
        /// </summary>
        /// <param name="pkcs12CertificateByteArray">Byte array representation of a X.509 PKCS#12 file.</param>
        /// <param name="pkcs12CertificatePassword">Password for accessing the information in the PKCS#12 file.</param>
        /// <returns>Signer's X.509 certificate from the PKCS#12 file.</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">
        /// There was an error with a cryptographic operation.
        /// </exception>
        public static X509Certificate2 loadPKCS12SignerCertificate(Byte[] pkcs12CertificateByteArray, SecureString pkcs12CertificatePassword)
        {
            try
            {
                // Same as the path overload: HasPrivateKey is not checked, so callers must confirm
                // the key is present.
                return new X509Certificate2(pkcs12CertificateByteArray, pkcs12CertificatePassword);
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                throw ce;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public String CurrentStoreName
        {
            get { return currentStoreName; }
            set { currentStoreName = value; }
        }

        public X509Store CurrentStore
        {
            get { return currentStore; }
            set { currentStore = value; }
        }
    }
}
