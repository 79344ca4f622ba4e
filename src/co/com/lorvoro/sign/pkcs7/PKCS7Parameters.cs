/*
 * Carries the per-signer input for PKCS#7 signing, extending SignatureParameters with whether the
 * content is attached, an optional file name and a holder for a signature produced elsewhere. One
 * constructor takes bytes in memory, the other takes input and output file streams. Both create an
 * empty PKCS7ParametersSignature, so later code can fill it in without a null check.
 */
using System;
using System.IO;

using co.com.lorvoro.certitoken;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;

namespace co.com.lorvoro.sign.pkcs7
{
    [Serializable]
    public class PKCS7Parameters : SignatureParameters
    {
        private bool attached;

        /// <summary>
        /// In PKCS7SignHash, a non-empty name makes signData treat the bytes as a precomputed
        /// digest and sign by hash; a null or empty name selects full-content signing.
        /// </summary>
        private string fileNameAndExtension;

        public string FileNameAndExtension
        {
            set { fileNameAndExtension = value; }
            get { return fileNameAndExtension; }
        }

        private PKCS7ParametersSignature pkcs7ParametersSignature;

        public PKCS7ParametersSignature Pkcs7ParametersSignature
        {
            set { pkcs7ParametersSignature = value; }
            get { return pkcs7ParametersSignature; }
        }

        public PKCS7Parameters(byte[] bytesToSign, RevocationVerify revocationVerify,
            CertificateConfiguration certificateConf, CertiTokenConfiguration certiTokenConf, bool attached)
            : base(bytesToSign, revocationVerify, certificateConf, certiTokenConf)
        {
            this.pkcs7ParametersSignature = new PKCS7ParametersSignature();
            this.attached = attached;
        }

        public PKCS7Parameters(FileStream fileStreamToSign, FileStream fileStreamSigned,
            RevocationVerify revocationVerify, CertificateConfiguration certificateConf,
            CertiTokenConfiguration certiTokenConf, bool attached)
            : base(fileStreamToSign, fileStreamSigned, revocationVerify, certificateConf, certiTokenConf)
        {
            this.pkcs7ParametersSignature = new PKCS7ParametersSignature();
            this.attached = attached;
        }

        public override void validate()
        {

            // Delegates to the base checks, reporting failures under code S0102.
            validateData("S0102");
        }

        public bool Attached
        {
            get { return attached; }
        }
    }
}
