/*
 * Builds a certificate configuration from certificate bytes and a password. Both constructors call
 * validate right away. validate loads an X509Certificate2 into the base class, reads its private
 * key, and turns every failure into a CertificateInitException with a resource message code.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;

namespace com.lorvoro.sign.certificate
{
    [Serializable]
    public class CertificateFromBytes : CertificateConfiguration
    {
        private readonly byte[] certificateBytes;
        private readonly String password;
        private readonly String alias;

        public CertificateFromBytes(byte[] certificateBytes, String password)
        {
            // The empty alias keeps this overload from failing the null check in validate.
            alias = "";
            this.certificateBytes = certificateBytes;
            this.password = password;
            validate();
        }

        public CertificateFromBytes(byte[] certificateBytes, String password, String alias)
        {
            this.alias = alias;
            this.certificateBytes = certificateBytes;
            this.password = password;
            validate();
        }

        public override void validate()
        {
            // Only null inputs are rejected here. Empty strings pass this check and go on to
            // loading.
            if (certificateBytes == null || alias == null || password == null)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0100"));
            }
            try
            {
                // A wrong password or bytes that are not a readable certificate raise
                // CryptographicException, which becomes S0101.
                certificateX509 = new X509Certificate2(certificateBytes, password);
                privateKey = certificateX509.PrivateKey;
                if (privateKey == null)
                {
                    // This S0210 exception is caught by the general handler below. Callers then
                    // see the S0300 text followed by the S0210 text.
                    throw new CertificateInitException(CertificateInitException.getMessage("S0210"));
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0101") + " la contraseña ingresada es incorrecta o el archivo no tiene formato valido.");
            }
            catch (Exception exception)
            {
                // The inner message is appended directly after the S0300 text.
                throw new CertificateInitException(CertificateInitException.getMessage("S0300") + exception.Message);
            }
        }
    }
}
