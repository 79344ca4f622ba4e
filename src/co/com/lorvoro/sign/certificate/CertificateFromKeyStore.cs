/*
 * Wraps an already loaded X509Certificate2 as a CertificateConfiguration. Each constructor that
 * takes a certificate stores it and then calls validate. validate copies the certificate and its
 * private key into base-class members, and throws a CertificateInitException when either one is
 * missing.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.sign.certificate
{
    [Serializable]
    public class CertificateFromKeyStore:CertificateConfiguration
    {
        private readonly X509Certificate2 certificateKeystore;
        private String alias;
        private String password;

        public CertificateFromKeyStore(X509Certificate2 certificateKeystore)
        {
            this.certificateKeystore = certificateKeystore;
            validate();
        }

        /// <summary>
        /// Does not call validate, so the base-class certificate and key members are left as the
        /// base class sets them.
        /// </summary>
        public CertificateFromKeyStore()
        {
        }

        public CertificateFromKeyStore(X509Certificate2 certificateKeystore, String password)
        {
            this.certificateKeystore = certificateKeystore;
            alias = "";
            this.password = password;
            validate();
        }

        public CertificateFromKeyStore(X509Certificate2 certificateKeystore, String password, String alias)
        {
            this.certificateKeystore = certificateKeystore;
            this.alias = alias;
            this.password = password;
            validate();
        }

        public override void validate()
        {
            // A null certificate fails with code S0100 before any key is read.
            if (certificateKeystore == null)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0100"));
            }
            try
            {
                certificateX509 = certificateKeystore;
                // Reading PrivateKey can throw CryptographicException, which the first handler
                // below passes on unchanged. It returns null when the certificate has no private
                // key.
                privateKey = certificateKeystore.PrivateKey;
                if (privateKey == null)
                {
                    // The general handler below catches this exception and throws it again, so
                    // callers still receive it as a CertificateInitException.
                    throw new CertificateInitException(CertificateInitException.getMessage("S0210"));
                }
            }
            catch (System.Security.Cryptography.CryptographicException cryptographicException)
            {
                throw cryptographicException;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
    }
}
