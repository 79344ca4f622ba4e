/*
 * Holds the inputs for XML signing: document bytes, target element ids, policy values, an output
 * declaration encoding and optional time-stamp settings. validate runs the base check under code
 * S0103, requires at least one of tags, policy id or policy hash, and rejects bytes that do not
 * parse as XML. Setting TimeStampSettings is the only way to turn on Timestamp, and the XAdES
 * signer reads Timestamp and TsaProperties to decide on and configure the time-stamp.
 */
using System;
using System.Xml;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.kronos;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.sign.certificate;

namespace co.com.lorvoro.sign.xml
{
    public class XmlParameters : SignatureParameters
    {

        private Boolean timestamp;
        private TSAProperties tsaProperties;

        protected internal string[] tagsToSign;
        private String sigPolicyId;
        protected String policyHash;
        protected String xmlEncodingDeclaration;

        /// <summary>
        /// The base receives null as its fourth argument. The array is stored as given, and the
        /// enveloped signers turn an empty-string entry into a reference to the whole document.
        /// </summary>
        public XmlParameters(byte[] bytesToSign, RevocationVerify revocationVerify, CertificateConfiguration certificateConf, String[] tagsToSign) : base(bytesToSign, revocationVerify, certificateConf, null)
        {
            this.tagsToSign = tagsToSign;
        }

        /// <exception cref="co.com.lorvoro.sign.exception.SignatureParametersException"></exception>
        public override void validate()
        {
            base.validateData("S0103");

            // Fails only when all three values are null, so an empty tags array passes when no
            // policy value is set.
            if (tagsToSign == null && sigPolicyId == null && policyHash == null)
            {
                throw new SignatureParametersException(SignatureParametersException.getMessage("S0103"));
            }

            if (!isAGoodXml(bytesToSign))
            {
                throw new SignatureParametersException(SignatureParametersException.getMessage("S0103") + " Los bytes ingresados no corresponden a un archivo xml.");
            }
        }

        /// <summary>
        /// Parses the whole input into a throwaway XmlDocument; any exception, including one from a
        /// null array, is reported as false.
        /// </summary>
        public static bool isAGoodXml(byte[] bytesXml)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(new System.IO.MemoryStream(bytesXml));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        public virtual String PolicyHash
        {
            get { return policyHash; }
            set { this.policyHash = value; }
        }

        public virtual String SigPolicyId
        {
            get { return sigPolicyId; }
            set { this.sigPolicyId = value; }
        }

        public virtual string[] TagsToSign
        {
            get
            {
                return tagsToSign;
            }
            set
            {
                tagsToSign = value;
            }
        }

        /// <summary>
        /// protected internal, so only this assembly or subclasses can set the encoding that the
        /// enveloping signer writes into its declaration.
        /// </summary>
        protected internal string XmlEncodingDeclaration
        {

            get
            {
                return xmlEncodingDeclaration;
            }

            set
            {
                this.xmlEncodingDeclaration = value;
            }
        }

        /// <summary>
        /// Write-only: assigning any value, including null, sets Timestamp to true, and nothing
        /// shown sets it back to false.
        /// </summary>
        public virtual TSAProperties TimeStampSettings
        {
            set
            {
                timestamp = true;
                tsaProperties = value;
            }
        }

        public virtual Boolean Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        public virtual TSAProperties TsaProperties
        {
            get
            {
                return tsaProperties;
            }
        }

    }
}
