// Stand-in for the maker's fork of iText (iTextSharpCert.text.pdf.security): long-term validation
// data (the DSS dictionary) that the served iTextSharp.LGPLv2.Core lacks, with an OCSP client that
// asks the responder named in each certificate and an offline CRL client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using co.com.lorvoro.verify.signatures;
using iTextSharpCert.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using L = iTextSharp.text.pdf;

namespace iTextSharpCert.text.pdf.security
{
    /// <summary>OCSP answers kept by certificate (issuer and serial number).</summary>
    public class ResponseOcspCache
    {
        internal readonly Dictionary<String, byte[]> Responses = new Dictionary<String, byte[]>();

        internal static String Key(X509Certificate cert)
        {
            return cert.IssuerDN + "#" + cert.SerialNumber;
        }
    }

    public class OcspClientBouncyCastle
    {
        /// <summary>The encoded OCSPResponse of the responder named in the certificate, or null when there is none or the status is not good.</summary>
        internal byte[] GetEncoded(X509Certificate cert, X509Certificate issuer)
        {
            // The responder URL always comes from the certificate itself. iText's
            // OcspClientBouncyCastle.GetEncoded instead takes the URL as a third argument and
            // falls back to the certificate's own URL only when that argument is null.
            String url = CertificateCheck.OcspUrl(cert);
            if (url == null)
            {
                return null;
            }
            OcspReqGenerator generator = new OcspReqGenerator();
            generator.AddRequest(new CertificateID(CertificateID.HashSha1, issuer, cert.SerialNumber));
            byte[] nonce = new byte[16];
            new Random().NextBytes(nonce);
            generator.SetRequestExtensions(new X509Extensions(new Dictionary<DerObjectIdentifier, X509Extension>
            {
                { OcspObjectIdentifiers.PkixOcspNonce, new X509Extension(false, new DerOctetString(new DerOctetString(nonce))) }
            }));
            OcspResp ocsp = new OcspResp(CertificateCheck.Post(url, generator.Generate().GetEncoded()));
            if (ocsp.Status != OcspRespStatus.Successful)
            {
                return null;
            }
            BasicOcspResp basic = (BasicOcspResp)ocsp.GetResponseObject();
            foreach (SingleResp single in basic.Responses)
            {
                if (single.GetCertID().SerialNumber.Equals(cert.SerialNumber) && single.GetCertStatus() == CertificateStatus.Good)
                {
                    // This returns the whole encoded OCSPResponse. iText's client returns only the
                    // encoded BasicOCSPResponse, and only when the answer holds exactly one single
                    // response.
                    return ocsp.GetEncoded();
                }
            }
            return null;
        }
    }

    public class CrlClientOffline
    {
        private readonly List<X509Crl> crls = new List<X509Crl>();

        public CrlClientOffline(String folder)
        {
            X509CrlParser parser = new X509CrlParser();
            foreach (String file in Directory.GetFiles(folder))
            {
                X509Crl crl = parser.ReadCrl(File.ReadAllBytes(file));
                if (crl != null)
                {
                    crls.Add(crl);
                }
            }
        }

        /// <summary>The CRLs of the folder that the certificate's issuer signed.</summary>
        internal List<byte[]> GetEncoded(X509Certificate cert, X509Certificate issuer)
        {
            // Only CRLs whose issuer name matches the certificate's issuer are returned, and when
            // an issuer certificate is given, the issuer's key must also verify them. iText's
            // CrlClientOffline holds a single CRL, given as bytes or as an object, and returns it
            // for every certificate.
            return crls.Where(c => c.IssuerDN.Equivalent(cert.IssuerDN) && (issuer == null || Verifies(c, issuer))).Select(c => c.GetEncoded()).ToList();
        }

        private static bool Verifies(X509Crl crl, X509Certificate issuer)
        {
            try
            {
                crl.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class LtvVerification
    {
        public enum Level { OCSP, CRL, OCSP_CRL, OCSP_OPTIONAL_CRL }
        public enum CertificateOption { SIGNING_CERTIFICATE, WHOLE_CHAIN }
        public enum CertificateInclusion { YES, NO }

        private class ValidationData
        {
            internal readonly List<byte[]> Certs = new List<byte[]>();
            internal readonly List<byte[]> Ocsps = new List<byte[]>();
            internal readonly List<byte[]> Crls = new List<byte[]>();
        }

        private readonly PdfStamper stamper;
        private readonly Dictionary<String, ValidationData> validated = new Dictionary<String, ValidationData>();

        internal LtvVerification(PdfStamper stamper)
        {
            this.stamper = stamper;
        }

        /// <summary>Records certificates and revocation data for the named signature; true when revocation data was found.</summary>
        public bool AddVerification(String signatureName, List<X509Certificate> extraCertificates, OcspClientBouncyCastle ocspClient, CrlClientOffline crlClient, CertificateOption certificateOption, Level level, CertificateInclusion certificateInclusion, ref ResponseOcspCache ocspCache)
        {
            if (ocspCache == null)
            {
                ocspCache = new ResponseOcspCache();
            }
            byte[] contents = stamper.Lgpl.AcroFields.GetSignatureDictionary(signatureName).GetAsString(L.PdfName.Contents).GetOriginalBytes();
            CmsSignedData signedData = new CmsSignedData(contents);
            List<X509Certificate> pool = signedData.GetCertificates("Collection").GetMatches(null).Cast<X509Certificate>().Concat(extraCertificates ?? new List<X509Certificate>()).ToList();
            SignerInformation signer = signedData.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
            X509Certificate signing = pool.First(c => signer.SignerID.Match(c));
            List<X509Certificate> certificates = new List<X509Certificate>();
            foreach (X509Certificate start in certificateOption == CertificateOption.WHOLE_CHAIN ? new[] { signing }.Concat(extraCertificates ?? new List<X509Certificate>()) : new[] { signing })
            {
                for (X509Certificate cert = start; cert != null && !certificates.Contains(cert); cert = certificateOption == CertificateOption.WHOLE_CHAIN ? Issuer(cert, pool) : null)
                {
                    certificates.Add(cert);
                }
            }
            ValidationData data = new ValidationData();
            foreach (X509Certificate cert in certificates)
            {
                X509Certificate issuer = Issuer(cert, pool);
                byte[] ocsp = null;
                if (ocspClient != null && level != Level.CRL && issuer != null)
                {
                    String key = ResponseOcspCache.Key(cert);
                    if (!ocspCache.Responses.TryGetValue(key, out ocsp))
                    {
                        ocsp = ocspClient.GetEncoded(cert, issuer);
                        ocspCache.Responses[key] = ocsp;
                    }
                    if (ocsp != null)
                    {
                        data.Ocsps.Add(ocsp);
                    }
                }
                if (crlClient != null && issuer != null && (level == Level.CRL || level == Level.OCSP_CRL || (level == Level.OCSP_OPTIONAL_CRL && ocsp == null)))
                {
                    foreach (byte[] crl in crlClient.GetEncoded(cert, issuer).Where(c => !data.Crls.Any(d => d.SequenceEqual(c))))
                    {
                        data.Crls.Add(crl);
                    }
                }
                if (certificateInclusion == CertificateInclusion.YES)
                {
                    data.Certs.Add(cert.GetEncoded());
                }
            }
            if (data.Ocsps.Count == 0 && data.Crls.Count == 0)
            {
                return false;
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                validated[BitConverter.ToString(sha1.ComputeHash(contents)).Replace("-", "")] = data;
            }
            return true;
        }

        /// <summary>The issuer found in the pool, or null for a self-signed certificate or an unknown issuer.</summary>
        private static X509Certificate Issuer(X509Certificate cert, List<X509Certificate> pool)
        {
            if (cert.IssuerDN.Equivalent(cert.SubjectDN))
            {
                return null;
            }
            return pool.FirstOrDefault(c => c.SubjectDN.Equivalent(cert.IssuerDN) && Signed(cert, c));
        }

        private static bool Signed(X509Certificate cert, X509Certificate issuer)
        {
            try
            {
                cert.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes the recorded data as the catalog's DSS dictionary (kept entries of an earlier DSS stay).</summary>
        internal void Merge()
        {
            if (validated.Count == 0)
            {
                return;
            }
            L.PdfWriter writer = stamper.Lgpl.Writer;
            L.PdfDictionary catalog = stamper.Lgpl.Reader.Catalog;
            L.PdfDictionary old = catalog.GetAsDict(new L.PdfName("DSS"));
            L.PdfDictionary vri = new L.PdfDictionary();
            L.PdfArray certs = new L.PdfArray(), ocsps = new L.PdfArray(), crls = new L.PdfArray();
            if (old != null)
            {
                Keep(old, "Certs", certs);
                Keep(old, "OCSPs", ocsps);
                Keep(old, "CRLs", crls);
                L.PdfDictionary oldVri = old.GetAsDict(new L.PdfName("VRI"));
                if (oldVri != null)
                {
                    vri.Merge(oldVri);
                }
            }
            foreach (KeyValuePair<String, ValidationData> entry in validated)
            {
                L.PdfDictionary vd = new L.PdfDictionary();
                vd.Put(new L.PdfName("Cert"), Streams(writer, entry.Value.Certs, certs));
                vd.Put(new L.PdfName("OCSP"), Streams(writer, entry.Value.Ocsps, ocsps));
                vd.Put(new L.PdfName("CRL"), Streams(writer, entry.Value.Crls, crls));
                vri.Put(new L.PdfName(entry.Key), writer.AddToBody(vd, false).IndirectReference);
            }
            L.PdfDictionary dss = new L.PdfDictionary();
            dss.Put(new L.PdfName("VRI"), writer.AddToBody(vri, false).IndirectReference);
            dss.Put(new L.PdfName("Certs"), writer.AddToBody(certs, false).IndirectReference);
            dss.Put(new L.PdfName("OCSPs"), writer.AddToBody(ocsps, false).IndirectReference);
            dss.Put(new L.PdfName("CRLs"), writer.AddToBody(crls, false).IndirectReference);
            catalog.Put(new L.PdfName("DSS"), writer.AddToBody(dss, false).IndirectReference);
            typeof(L.PdfStamperImp).GetMethod("MarkUsed", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(L.PdfObject) }, null).Invoke(writer, new object[] { catalog });
            validated.Clear();
        }

        private static void Keep(L.PdfDictionary old, String name, L.PdfArray into)
        {
            L.PdfArray array = old.GetAsArray(new L.PdfName(name));
            if (array != null)
            {
                foreach (L.PdfObject item in array.ArrayList)
                {
                    into.Add(item);
                }
            }
        }

        private static L.PdfArray Streams(L.PdfWriter writer, List<byte[]> contents, L.PdfArray all)
        {
            L.PdfArray refs = new L.PdfArray();
            foreach (byte[] bytes in contents)
            {
                L.PdfStream stream = new L.PdfStream(bytes);
                stream.FlateCompress();
                L.PdfIndirectReference reference = writer.AddToBody(stream, false).IndirectReference;
                refs.Add(reference);
                all.Add(reference);
            }
            return refs;
        }
    }
}
