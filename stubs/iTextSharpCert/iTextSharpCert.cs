// Stand-in for the maker's fork of iText (iTextSharpCert), which is not available: a facade with
// the fork's names that hands on to the served iTextSharp.LGPLv2.Core, plus what the fork adds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using iTextSharpCert.text.pdf.security;

namespace iTextSharpCert.text
{
    public class DocumentException : Exception
    {
        public DocumentException(String message) : base(message) { }
    }

    public class BadElementException : DocumentException
    {
        public BadElementException(String message) : base(message) { }
    }

    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = llx; Bottom = lly; Right = urx; Top = ury;
        }

        public float Left { get; set; }
        public float Bottom { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
    }

    public class Image
    {
        public static Image GetInstance(byte[] bytes)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}

namespace iTextSharpCert.text.pdf
{
    public abstract class PdfObject
    {
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName ADOBE_PPKMS = new PdfName("Adobe.PPKMS");
        public static readonly PdfName ADOBE_PPKLITE = new PdfName("Adobe.PPKLite");
        public static readonly PdfName ADBE_PKCS7_SHA1 = new PdfName("adbe.pkcs7.sha1");
        public static readonly PdfName ETSI_RFC3161 = new PdfName("ETSI.RFC3161");
        public static readonly PdfName CONTENTS = new PdfName("Contents");
        public static readonly PdfName TYPE = new PdfName("Type");
        public static readonly PdfName DOCTIMESTAMP = new PdfName("DocTimeStamp");

        public PdfName(String name)
        {
            Name = name;
        }

        public String Name { get; private set; }
    }

    public class PdfString : PdfObject
    {
        public PdfString(String value) { throw new NotImplementedException("issue 5"); }
        public PdfString(byte[] value) { throw new NotImplementedException("issue 5"); }
        public PdfString SetHexWriting(bool hexWriting) { throw new NotImplementedException("issue 5"); }
    }

    public class PdfDate : PdfString
    {
        public PdfDate(DateTime date) : base(date.ToString()) { }
    }

    public class PdfDictionary : PdfObject
    {
        public void Put(PdfName key, PdfObject value) { throw new NotImplementedException("issue 5"); }
        public ICollection<PdfName> Keys { get { throw new NotImplementedException("issue 5"); } }
    }

    public class PdfSignature : PdfDictionary
    {
        public PdfSignature(PdfName filter, PdfName subFilter) { throw new NotImplementedException("issue 5"); }
        public PdfDate Date { set { throw new NotImplementedException("issue 5"); } }
        public String Reason { set { throw new NotImplementedException("issue 5"); } }
        public String Location { set { throw new NotImplementedException("issue 5"); } }
    }

    public class PdfWriter
    {
        public const int STANDARD_ENCRYPTION_128 = 1;
    }

    public class PdfDeveloperExtension
    {
        public static readonly PdfDeveloperExtension ESIC_1_7_EXTENSIONLEVEL5 = new PdfDeveloperExtension();
    }

    public class PdfReader
    {
        public PdfReader(byte[] pdf) { throw new NotImplementedException("issue 5"); }
        public PdfReader(byte[] pdf, byte[] password) { throw new NotImplementedException("issue 5"); }
        public int NumberOfPages { get { throw new NotImplementedException("issue 5"); } }
    }

    public class AcroFields
    {
        public List<String> GetSignatureNames() { throw new NotImplementedException("issue 5"); }
    }

    public class PdfStamper
    {
        public PdfStamper(PdfReader reader, Stream os, char pdfVersion, bool append) { throw new NotImplementedException("issue 5"); }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, String tempFile, bool append)
        {
            throw new NotImplementedException("issue 5");
        }

        public AcroFields AcroFields { get { throw new NotImplementedException("issue 5"); } }
        public PdfSignatureAppearance SignatureAppearance { get { throw new NotImplementedException("issue 5"); } }
        public LtvVerification LtvVerification { get { throw new NotImplementedException("issue 6"); } }
        public void SetEncryption(byte[] userPassword, byte[] ownerPassword, int permissions, int encryptionType) { throw new NotImplementedException("issue 5"); }
        public void Close() { throw new NotImplementedException("issue 5"); }
    }

    public class PdfSignatureAppearance
    {
        public interface ISignatureEvent
        {
            void GetSignatureDictionary(PdfDictionary sig);
        }

        public enum RenderingMode
        {
            DESCRIPTION,
            NAME_AND_DESCRIPTION,
            GRAPHIC_AND_DESCRIPTION,
            GRAPHIC
        }

        public DateTime SignDate { get; set; }
        public String Reason { get; set; }
        public String Location { get; set; }
        public ISignatureEvent SignatureEvent { get; set; }
        public Image SignatureGraphic { get; set; }
        public String Layer2Text { get; set; }
        public bool Acro6Layers { get; set; }
        public RenderingMode SignatureRenderingMode { get; set; }
        public PdfDictionary CryptoDictionary { get; set; }
        public LinkedList<ImageSettings> ImageSettings { get; set; }
        public Stream Originalout { get { throw new NotImplementedException("issue 5"); } }

        public void SetVisibleSignature(String fieldName) { throw new NotImplementedException("issue 5"); }
        public void SetVisibleSignature(Rectangle rectangle, int page, String fieldName) { throw new NotImplementedException("issue 5"); }
        public void AddDeveloperExtension(PdfDeveloperExtension extension) { throw new NotImplementedException("issue 6"); }
        public void PreClose(Dictionary<PdfName, int> exclusionSizes) { throw new NotImplementedException("issue 5"); }
        public Stream GetRangeStream() { throw new NotImplementedException("issue 5"); }
        public void Close(PdfDictionary update) { throw new NotImplementedException("issue 5"); }
        public MemoryStream CloseClone(PdfDictionary update) { throw new NotImplementedException("issue 5"); }
    }

    public class ImageSettings
    {
        public ImageSettings(String signFielName, byte[] byteImage, Rectangle rectangle, int signPage, bool imageValidation, String contentSignature, X509Certificate signCertificate, PdfSignatureAppearance.RenderingMode renderingSignature)
        {
            SignFielName = signFielName;
            ByteImage = byteImage;
            Rectangle = rectangle;
            SignPage = signPage;
            ImageValidation = imageValidation;
            ContentSignature = contentSignature;
            SignCertificate = signCertificate;
            RenderingSignature = renderingSignature;
        }

        public String SignFielName { get; set; }
        public byte[] ByteImage { get; set; }
        public Image Image { get; set; }
        public Rectangle Rectangle { get; set; }
        public int SignPage { get; set; }
        public int[] SignPages { get; set; }
        public bool ImageValidation { get; set; }
        public String ContentSignature { get; set; }
        public X509Certificate SignCertificate { get; set; }
        public PdfSignatureAppearance.RenderingMode RenderingSignature { get; set; }
    }
}

namespace iTextSharpCert.text.pdf.security
{
    public class ResponseOcspCache
    {
    }

    public class OcspClientBouncyCastle
    {
    }

    public class CrlClientOffline
    {
        public CrlClientOffline(String folder) { throw new NotImplementedException("issue 6"); }
    }

    public class LtvVerification
    {
        public enum Level { OCSP, CRL, OCSP_CRL, OCSP_OPTIONAL_CRL }
        public enum CertificateOption { SIGNING_CERTIFICATE, WHOLE_CHAIN }
        public enum CertificateInclusion { YES, NO }

        public bool AddVerification(String signatureName, List<Org.BouncyCastle.X509.X509Certificate> extraCertificates, OcspClientBouncyCastle ocspClient, CrlClientOffline crlClient, CertificateOption certificateOption, Level level, CertificateInclusion certificateInclusion, ref ResponseOcspCache ocspCache)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
