using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.sign.certificate
{
    [Serializable]
    public abstract class CertificateConfiguration
    {
        protected internal X509Certificate2 certificateX509;
        protected internal AsymmetricAlgorithm privateKey;
        protected internal String pathP12;
        protected internal String passwordP12;

        public abstract void validate();

        /// <summary>
        /// Stored as X509Certificate2 but exposed as the X509Certificate base type.
        /// </summary>
        public X509Certificate CertificateX509
        {
            get
            {
                return certificateX509;
            }
        }

        public AsymmetricAlgorithm PrivateKey
        {
            get
            {
                return privateKey;
            }
        }
    }
}
