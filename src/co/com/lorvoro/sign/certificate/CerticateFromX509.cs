/*
 * Wraps an already loaded X.509 certificate and private key as a certificate configuration, and
 * rejects a missing certificate or key when it is built.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.sign.certificate
{
    [Serializable]
    public class CerticateFromX509 : CertificateConfiguration
    {
        public CerticateFromX509(X509Certificate2 certificateX509, AsymmetricAlgorithm privateKey)
        {
            this.certificateX509 = certificateX509;
            this.privateKey = privateKey;
            // Calling validate here makes construction throw CertificateInitException if either
            // argument is null.
            this.validate();
        }

        public override void validate()
        {
            if (certificateX509 == null || privateKey == null)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0100"));
            }
        }
    }
}
