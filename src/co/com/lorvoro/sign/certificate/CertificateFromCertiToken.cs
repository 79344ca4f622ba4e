using System;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.sign.certificate
{
    /// <summary>
    /// A certificate whose private key stays at the CertiToken service: the user's credentials and
    /// the certificate's serial and issuer, which the service uses to find it.
    /// </summary>
    [Serializable]
    public class CertificateFromCertiToken : CertificateConfiguration
    {
        private String user;
        private String password;
        private String serialCertificate;
        private String issuer;

        public CertificateFromCertiToken(String user, String password, String serialCertificate, String issuer)
        {
            this.user = user;
            this.password = password;
            this.serialCertificate = serialCertificate;
            this.issuer = issuer;
            validate();
        }

        public override void validate()
        {
            if (user == null || password == null || serialCertificate == null || issuer == null)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0100"));
            }
        }

        public String getUser()
        {
            return user;
        }

        public String getPassword()
        {
            return password;
        }

        public String getSerialCertificate()
        {
            return serialCertificate;
        }

        public String getIssuer()
        {
            return issuer;
        }
    }
}
