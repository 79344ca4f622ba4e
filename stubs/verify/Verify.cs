// Stand-in for the maker's signature verifier, which is not available: it checks PKCS#7, XML and
// PDF signatures, certificate validity and revocation, with only the members the library calls.
using System;
using System.IO;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;

namespace co.com.lorvoro.verify.certificates.revocation
{
    public enum VerifyType
    {
        CRL_ONLY,
        OCSP_ONLY,
        OCSP_CRL,
        CRL_OCSP
    }

    public class RevocationVerify
    {
        public RevocationVerify(String type, DateTime validationDate, String crlPathDirectory)
            : this(type, validationDate, crlPathDirectory, null)
        {
        }

        public RevocationVerify(String type, DateTime validationDate, String crlPathDirectory, Object unused)
            : this(ParseType(type), validationDate, crlPathDirectory)
        {
        }

        public RevocationVerify(VerifyType type, DateTime validationDate)
            : this(type, validationDate, null)
        {
        }

        public RevocationVerify(VerifyType type, DateTime validationDate, String crlPathDirectory)
        {
            Type = type;
            ValidationDate = validationDate;
            CrlPathDirectory = crlPathDirectory;
            Crl = type != VerifyType.OCSP_ONLY;
            Ocsp = type != VerifyType.CRL_ONLY;
        }

        public bool Crl { get; set; }
        public bool Ocsp { get; set; }
        public String CrlPathDirectory { get; set; }
        internal DateTime ValidationDate { get; private set; }
        internal VerifyType Type { get; private set; }

        private static VerifyType ParseType(String type)
        {
            if (type == null || !Enum.IsDefined(typeof(VerifyType), type))
            {
                throw new ArgumentException("Tipo de verificación de revocación desconocido: '" + type
                    + "'. Los tipos válidos son CRL_ONLY, OCSP_ONLY, OCSP_CRL y CRL_OCSP.", "type");
            }
            return (VerifyType)Enum.Parse(typeof(VerifyType), type);
        }
    }
}

namespace co.com.lorvoro.verify.signatures
{
    public class SignParameters
    {
        public byte[] DocumentSigned { get; set; }
        public FileStream DocumentStream { get; set; }
        public byte[] SignedContentDetached { get; set; }
        public RevocationVerify RevocationValidation { get; set; }
        public String PdfPasswordCypher { get; set; }
    }

    public abstract class VerifySign
    {
        internal SignParameters Parameters;

        /// <summary>Checks every signature and its certificate; revocation only when the argument is true.</summary>
        public ProcessResponseVerify verifyDocument(bool verifyRevocation)
        {
            ProcessResponseVerify response = new ProcessResponseVerify();
            CertificateCheck checker = new CertificateCheck(verifyRevocation ? Parameters.RevocationValidation : null,
                Parameters.RevocationValidation != null ? Parameters.RevocationValidation.ValidationDate : DateTime.Now, response);
            Verify(checker, response);
            response.setExito(response.getMessageResponse().Count == 0);
            return response;
        }

        internal abstract void Verify(CertificateCheck checker, ProcessResponseVerify response);
    }

    public static class VerifySignFactory
    {
        public static readonly String PKCS7AttachedFile = "PKCS7AttachedFile";
        public static readonly String PKCS7DetachedFile = "PKCS7DetachedFile";
        public static readonly String XmlEnvelopedFile = "XmlEnvelopedFile";
        public static readonly String PDFFile = "PDFFile";

        public static VerifySign GetVerifier(String type, SignParameters parameters)
        {
            VerifySign verifier;
            if (type == PKCS7AttachedFile || type == PKCS7DetachedFile)
            {
                verifier = new Pkcs7Verifier(type == PKCS7AttachedFile);
            }
            else if (type == XmlEnvelopedFile)
            {
                verifier = new XmlEnvelopedVerifier();
            }
            else if (type == PDFFile)
            {
                verifier = new PdfVerifier();
            }
            else
            {
                throw new ArgumentException("Tipo de verificador desconocido: " + type, "type");
            }
            verifier.Parameters = parameters;
            return verifier;
        }
    }
}
