/*
 * Holds the input for XmlDetached: certificate configuration, revocation settings, the URI of the
 * content to sign, and an optional encoding name for the output's XML declaration.
 */
namespace co.com.lorvoro.sign.xml
{
    using co.com.lorvoro.verify.certificates.revocation;
    using co.com.lorvoro.sign.exception;
    using co.com.lorvoro.sign.certificate;

    public class XmlDetachedParameters : SignatureParameters
    {

        private string uriXml;
        private string xmlEncodingDeclaration;
        /// <summary>
        /// An empty byte array goes to the base class as the data, since the signed content is
        /// reached through the URI.
        /// </summary>
        public XmlDetachedParameters(RevocationVerify revocationVerify, CertificateConfiguration certificateConf, string uriXml)
            : base(new byte[0], revocationVerify, certificateConf, null)
        {
            this.uriXml = uriXml;
        }

        /// <summary>
        /// Runs the base data check with code S0104, then rejects a null URI with the same code. An
        /// empty string passes.
        /// </summary>
        public override void validate()
        {
            validateData("S0104");
            if (uriXml == null){
               throw new SignatureParametersException(SignatureParametersException.getMessage("S0104"));
            }
        }

        /// <summary>
        /// uriXml
        /// </summary>
        public virtual string UriXml
        {
            get
            {
                return uriXml;
            }
            set
            {
                uriXml = value;
            }
        }

        public string XmlEncodingDeclaration
        {
            get
            {
                return xmlEncodingDeclaration;
            }
            set
            {
                xmlEncodingDeclaration = value;
            }
        }
    }
}
