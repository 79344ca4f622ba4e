using System;
using System.Collections;
using System.Collections.Generic;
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

        /// <summary>
        /// CA certificates by subject name; when set, chainCAHash builds the chain from them
        /// instead of the system's stores.
        /// </summary>
        public Dictionary<String, X509Certificate2> MapCA { get; set; }

        /// <summary>
        /// The signer certificate's chain, signer first, as the system builds it.
        /// </summary>
        public ArrayList chainCA()
        {
            ArrayList chain = new ArrayList();
            X509Chain x509Chain = new X509Chain();
            x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            x509Chain.Build(certificateX509);
            foreach (X509ChainElement element in x509Chain.ChainElements)
            {
                chain.Add(element.Certificate);
            }
            return chain;
        }

        /// <summary>
        /// The signer certificate's chain, signer first, walking each issuer through the given map
        /// of CA certificates until a self-signed one or an issuer the map lacks.
        /// </summary>
        public ArrayList chainCAHash(Dictionary<String, X509Certificate2> mapCA)
        {
            ArrayList chain = new ArrayList();
            X509Certificate2 current = certificateX509;
            while (current != null && chain.Count <= mapCA.Count)
            {
                chain.Add(current);
                X509Certificate2 issuer;
                if (current.Subject == current.Issuer || !mapCA.TryGetValue(current.Issuer, out issuer))
                {
                    break;
                }
                current = issuer;
            }
            return chain;
        }
    }
}
