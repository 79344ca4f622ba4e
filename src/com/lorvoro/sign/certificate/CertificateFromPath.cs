/*
 * Stores a certificate file path and password in base-class members. Construction checks only that
 * neither is null and does not open the file.
 */
using System;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;

namespace com.lorvoro.sign.certificate
{
    [Serializable]
    public class CertificateFromPath : CertificateConfiguration
    {
        private String password;

        public CertificateFromPath(String pathP12, String password)
        {
            this.pathP12 = pathP12;
            passwordP12 = password;
            validate();
        }

        public override void validate()
        {
            // A missing path or password fails with code S0100.
            if (pathP12 == null || passwordP12 == null)
            {
                throw new CertificateInitException(CertificateInitException.getMessage("S0100"));
            }
        }
    }
}
