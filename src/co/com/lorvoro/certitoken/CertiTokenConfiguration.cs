/*
 * Holds the two CertiToken service URLs, one for signing and one for listing certificates, behind
 * get and set methods. CertificateClient reads the list URL to build its POST request. validate
 * raises SignatureParametersException when both URLs are null or when both are empty strings.
 */
using co.com.lorvoro.sign.exception;
using System;

namespace co.com.lorvoro.certitoken
{
    [Serializable]
    public class CertiTokenConfiguration
    {
        /// <summary>
        /// Both fields are set only through the constructor or the setters, and nothing checks them
        /// until validate is called.
        /// </summary>
        private String URL_MS_SIGN, URL_MS_LIST_CERTIFICATE;
        
        public CertiTokenConfiguration(String urlMsSign, String urlMsListCertificate)
        {
            this.URL_MS_SIGN = urlMsSign;
            this.URL_MS_LIST_CERTIFICATE = urlMsListCertificate;
        }

        public void validate()
        {
            if (URL_MS_SIGN == null && URL_MS_LIST_CERTIFICATE == null)
                throw new SignatureParametersException("La URL de firma o de Listar los certificados para CertiToken no puede ser nula");

            if ("".Equals(URL_MS_SIGN) && "".Equals(URL_MS_LIST_CERTIFICATE))
                throw new SignatureParametersException("La URL de firma o de Listar los certificados para CertiToken no puede ser vacia");
        }

        public string getURL_MS_SIGN()
        {
            return URL_MS_SIGN;
        }

        public void setURL_MS_SIGN(string urlMsSign)
        {
            URL_MS_SIGN = urlMsSign;
        }

        public string getURL_MS_LIST_CERTIFICATE()
        {
            return URL_MS_LIST_CERTIFICATE;
        }

        public void setURL_MS_LIST_CERTIFICATE(string urlMsListCertificate)
        {
            URL_MS_LIST_CERTIFICATE = urlMsListCertificate;
        }
    }
}
