// Stand-in for the maker's fork of iText (iTextSharpCert.text.pdf.security): long-term validation
// data (DSS) that the served iTextSharp.LGPLv2.Core lacks, with OCSP and offline CRL clients.
using System;
using System.Collections.Generic;
using iTextSharpCert.text.pdf;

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

        private readonly PdfStamper stamper;

        internal LtvVerification(PdfStamper stamper)
        {
            this.stamper = stamper;
        }

        public bool AddVerification(String signatureName, List<Org.BouncyCastle.X509.X509Certificate> extraCertificates, OcspClientBouncyCastle ocspClient, CrlClientOffline crlClient, CertificateOption certificateOption, Level level, CertificateInclusion certificateInclusion, ref ResponseOcspCache ocspCache)
        {
            throw new NotImplementedException("issue 6");
        }

        internal void Merge()
        {
        }
    }
}
