// Stand-in for the maker's fork of iText (iTextSharpCert.text.pdf): PDF objects, reader and stamper
// with the fork's names, handing on to the served iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharpCert.text.pdf.security;
using L = iTextSharp.text.pdf;

namespace iTextSharpCert.text.pdf
{
    public class PdfName : L.PdfName
    {
        public static readonly PdfName ADOBE_PPKMS = new PdfName("Adobe.PPKMS");
        public static readonly PdfName ADOBE_PPKLITE = new PdfName("Adobe.PPKLite");
        public static readonly PdfName ADBE_PKCS7_SHA1 = new PdfName("adbe.pkcs7.sha1");
        public static readonly PdfName ETSI_RFC3161 = new PdfName("ETSI.RFC3161");
        public static readonly PdfName CONTENTS = new PdfName("Contents");
        public static readonly PdfName TYPE = new PdfName("Type");
        public static readonly PdfName DOCTIMESTAMP = new PdfName("DocTimeStamp");

        public PdfName(String name) : base(name) { }
    }

    public class PdfString : L.PdfString
    {
        public PdfString(String value) : base(value) { }
        public PdfString(byte[] value) : base(value) { }

        public new PdfString SetHexWriting(bool hexWriting)
        {
            base.SetHexWriting(hexWriting);
            return this;
        }
    }

    public class PdfDate : PdfString
    {
        public PdfDate(DateTime date) : base(new L.PdfDate(date).ToString()) { }
    }

    public class PdfDictionary : L.PdfDictionary
    {
        public PdfDictionary() { }
        internal PdfDictionary(L.PdfName type) : base(type) { }

        public new ICollection<PdfName> Keys
        {
            get { return base.Keys.Select(k => new PdfName(L.PdfName.DecodeName(k.ToString()))).ToList(); }
        }
    }

    public class PdfSignature : PdfDictionary
    {
        public PdfSignature(PdfName filter, PdfName subFilter) : base(new L.PdfName("Sig"))
        {
            Put(new L.PdfName("Filter"), filter);
            Put(new L.PdfName("SubFilter"), subFilter);
        }

        public PdfDate Date { set { Put(new L.PdfName("M"), value); } }
        public String Reason { set { Put(new L.PdfName("Reason"), new L.PdfString(value, L.PdfObject.TEXT_UNICODE)); } }
        public String Location { set { Put(new L.PdfName("Location"), new L.PdfString(value, L.PdfObject.TEXT_UNICODE)); } }
    }

    public class PdfWriter
    {
        public const int STANDARD_ENCRYPTION_128 = L.PdfWriter.STANDARD_ENCRYPTION_128;
    }

    public class PdfDeveloperExtension : L.PdfDeveloperExtension
    {
        public static readonly PdfDeveloperExtension ESIC_1_7_EXTENSIONLEVEL5 = new PdfDeveloperExtension(new L.PdfName("ESIC"), new L.PdfName("1.7"), 5);

        private PdfDeveloperExtension(L.PdfName prefix, L.PdfName baseversion, int level) : base(prefix, baseversion, level) { }
    }

    public class PdfReader : L.PdfReader
    {
        public PdfReader(byte[] pdf) : base(pdf) { }
        public PdfReader(byte[] pdf, byte[] password) : base(pdf, password) { }
    }

    public class AcroFields
    {
        private readonly L.AcroFields fields;

        internal AcroFields(L.AcroFields fields)
        {
            this.fields = fields;
        }

        public List<String> GetSignatureNames()
        {
            return new List<String>(fields.GetSignatureNames());
        }
    }

    public class PdfStamper
    {
        internal readonly L.PdfStamper Lgpl;
        internal readonly Stream Output;
        private PdfSignatureAppearance appearance;
        private LtvVerification ltvVerification;

        public PdfStamper(PdfReader reader, Stream os, char pdfVersion, bool append)
            : this(Open(() => new L.PdfStamper(reader, new KeepOpenStream(os), pdfVersion, append)), os) { }

        private PdfStamper(L.PdfStamper stamper, Stream os)
        {
            Lgpl = stamper;
            Output = os;
        }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, String tempFile, bool append)
        {
            return new PdfStamper(Open(() => L.PdfStamper.CreateSignature(reader, new KeepOpenStream(os), pdfVersion, tempFile, append)), os);
        }

        private static L.PdfStamper Open(Func<L.PdfStamper> open)
        {
            try
            {
                return open();
            }
            catch (iTextSharp.text.DocumentException e)
            {
                throw new DocumentException(e.Message);
            }
        }

        public AcroFields AcroFields { get { return new AcroFields(Lgpl.AcroFields); } }

        public PdfSignatureAppearance SignatureAppearance
        {
            get { return appearance ?? (appearance = new PdfSignatureAppearance(this)); }
        }

        public LtvVerification LtvVerification
        {
            get { return ltvVerification ?? (ltvVerification = new LtvVerification(this)); }
        }

        public void SetEncryption(byte[] userPassword, byte[] ownerPassword, int permissions, int encryptionType)
        {
            Lgpl.SetEncryption(userPassword, ownerPassword, permissions, encryptionType);
        }

        public void Close()
        {
            WriteDss();
            Lgpl.Close();
        }

        internal void WriteDss()
        {
            if (ltvVerification != null)
            {
                ltvVerification.Merge();
            }
        }
    }

    /// <summary>Hands writes on to the caller's stream and leaves it open when the port closes it.</summary>
    internal class KeepOpenStream : Stream
    {
        private readonly Stream inner;

        internal KeepOpenStream(Stream inner)
        {
            this.inner = inner;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }
        public override long Position { get { return inner.Position; } set { inner.Position = value; } }
        public override void Flush() { inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
        public override void SetLength(long value) { inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
        protected override void Dispose(bool disposing) { inner.Flush(); }
    }
}
