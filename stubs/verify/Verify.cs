// Stand-in for the maker's signature verifier, which is not available: it checks PKCS#7, XML and
// PDF signatures, certificate validity and revocation, with only the members the library calls.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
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
        {
            throw new NotImplementedException("issue 3");
        }

        public RevocationVerify(VerifyType type, DateTime validationDate)
            : this(type, validationDate, null)
        {
        }

        public RevocationVerify(VerifyType type, DateTime validationDate, String crlPathDirectory)
        {
            throw new NotImplementedException("issue 3");
        }

        public bool Crl { get; set; }
        public bool Ocsp { get; set; }
        public String CrlPathDirectory { get; set; }
        public DateTime ValidationDate { get; set; }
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
        public abstract ProcessResponseVerify verifyDocument(bool verifyRevocation);
    }

    public static class VerifySignFactory
    {
        public static readonly String PKCS7AttachedFile = "PKCS7AttachedFile";
        public static readonly String PKCS7DetachedFile = "PKCS7DetachedFile";
        public static readonly String XmlEnvelopedFile = "XmlEnvelopedFile";
        public static readonly String PDFFile = "PDFFile";

        public static VerifySign GetVerifier(String type, SignParameters parameters)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}

namespace co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS
{
    public class SignedLargeCMS
    {
        public void EncodeAndSign(X509Certificate2 certificate, bool detached, FileStream input, FileStream output)
        {
            throw new NotImplementedException("issue 3");
        }

        public void coSignLargeFile(X509Certificate2 certificate, FileStream input, FileStream output)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
