/*
 * Tests long-term validation of signed PDFs through LtvVerify.ltv and through the PDF signer's own
 * LTV settings. Signed builds a signed two-page PDF, and CheckLtv then reads the catalog's DSS
 * dictionary: the signer's and the TSA's certificates, OCSP responses or a CRL, and the VRI
 * entries. In these tests a trailing false given to ltv goes with the timestamp-first checks (two
 * VRI entries), and leaving it out goes with validation data first (one entry). Revocation
 * failures and TSA refusals come back as failed responses with codes S0717 and S0716.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.pdf;
using iTextSharpCert.text.pdf.security;
using NUnit.Framework;
using Org.BouncyCastle.Ocsp;
using L = iTextSharp.text.pdf;

namespace SignDotNet.Tests
{
    [TestFixture]
    public class LtvTests
    {
        /// <summary>
        /// A two-page PDF with one signature, made through PdfTests with its default parameters.
        /// </summary>
        private static byte[] Signed()
        {
            return PdfTests.SignOne(PdfTests.Params(PdfTests.MakePdf(2))).getResultado();
        }

        private static List<byte[]> Streams(L.PdfDictionary dss, String name)
        {
            // Each element of the named DSS array is resolved from its reference to a stream,
            // whose decoded bytes are returned. A missing array gives null and fails the test.
            L.PdfArray array = dss.GetAsArray(new L.PdfName(name));
            return array.ArrayList.Select(o => L.PdfReader.GetStreamBytes((L.PrStream)L.PdfReader.GetPdfObject(o))).ToList();
        }

        /// <summary>Checks both signatures, then the DSS: signer's and authority's certificates, revocation data, and VRI entries
        /// for the signature (and for the document timestamp when it came first, the DSS then being the last update).</summary>
        private static void CheckLtv(ProcessResponseSign response, bool ocsp, bool timestampFirst, String password = null)
        {
            Assert.IsTrue(response.isExito(), Env.Messages(response));
            L.PdfReader reader = PdfTests.Verified(response.getResultado(), 2, password, !timestampFirst);
            L.PdfDictionary dss = reader.Catalog.GetAsDict(new L.PdfName("DSS"));
            List<byte[]> certs = Streams(dss, "Certs");
            // Both certificates must appear byte for byte as their DER encodings.
            Assert.IsTrue(certs.Any(c => c.SequenceEqual(Env.Pki.Signer.Cert.GetEncoded())));
            Assert.IsTrue(certs.Any(c => c.SequenceEqual(Env.Pki.Tsa.Cert.GetEncoded())));
            if (ocsp)
            {
                CollectionAssert.IsNotEmpty(Streams(dss, "OCSPs"));
                // Every stored OCSP response must have the Successful status, not just one of
                // them.
                Assert.IsTrue(Streams(dss, "OCSPs").All(o => new OcspResp(o).Status == OcspRespStatus.Successful));
            }
            else
            {
                // The first stored CRL must have been issued by the test CA.
                Assert.AreEqual(Env.Pki.CaCert.SubjectDN, new Org.BouncyCastle.X509.X509CrlParser().ReadCrl(Streams(dss, "CRLs")[0]).IssuerDN);
            }
            L.PdfDictionary vri = dss.GetAsDict(new L.PdfName("VRI"));
            // A timestamp added first gets its own VRI entry next to the signature's, giving 2;
            // otherwise only the signature has one.
            Assert.AreEqual(timestampFirst ? 2 : 1, vri.Size);
            String first = reader.AcroFields.GetSignatureNames()[0];
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] contents = reader.AcroFields.GetSignatureDictionary(first).GetAsString(L.PdfName.Contents).GetOriginalBytes();
                // VRI keys are the SHA-1 of the signature's Contents bytes in upper-case hex:
                // BitConverter gives "AB-12-..." and removing the dashes leaves 40 characters.
                Assert.IsTrue(vri.Contains(new L.PdfName(BitConverter.ToString(sha1.ComputeHash(contents)).Replace("-", ""))));
            }
        }

        [Test]
        public void TimestampFirstThenValidationDataWithCrl()
        {
            // Each test starts with a fresh OCSP cache, passed by reference.
            ResponseOcspCache cache = new ResponseOcspCache();
            CheckLtv(LtvVerify.ltv("1", Signed(), Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl(), ref cache, null, false), false, true);
        }

        [Test]
        public void ValidationDataThenTimestampWithOcsp()
        {
            ResponseOcspCache cache = new ResponseOcspCache();
            CheckLtv(LtvVerify.ltv("1", Signed(), Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Ocsp(), ref cache, null), true, false);
        }

        [Test]
        public void UnsignedPdfReportsS0717()
        {
            ResponseOcspCache cache = new ResponseOcspCache();
            ProcessResponseSign response = LtvVerify.ltv("1", PdfTests.MakePdf(1), Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl(), ref cache, null);
            Assert.IsFalse(response.isExito());
            Assert.AreEqual("S0717", response.getMessageResponse().First.Value.getCodigo());
        }

        [Test]
        public void AnEarlierSignatureWithoutRevocationDataReportsS0717InBothOrders()
        {
            PdfParameters revoked = PdfTests.Params(PdfTests.MakePdf(1), Env.Pki.RevokedP12);
            revoked.setVerifyDocument(false);
            // The revoked signature is signed over again by the regular signer, so the document
            // holds two signatures.
            PdfParameters cosign = PdfTests.Params(PdfTests.SignOne(revoked).getResultado());
            cosign.setVerifyDocument(false);
            byte[] signed = PdfTests.SignOne(cosign).getResultado();
            ResponseOcspCache cache = new ResponseOcspCache();
            // The responder answers "revoked" for the first signer, and with no extra certificates to check, its
            // signature gets no revocation data.
            String noExtraCertificates = Directory.CreateDirectory(Path.Combine(Env.Pki.Folder, "none")).FullName;
            // Both orders must fail on the first signature, reporting S0717 first.
            foreach (ProcessResponseSign response in new[] { LtvVerify.ltv("1", signed, noExtraCertificates, PdfTests.Tsa(), Env.Ocsp(), ref cache, null, false),
                LtvVerify.ltv("1", signed, noExtraCertificates, PdfTests.Tsa(), Env.Ocsp(), ref cache, null) })
            {
                Assert.IsFalse(response.isExito());
                Assert.AreEqual("S0717", response.getMessageResponse().First.Value.getCodigo());
            }
        }

        [Test]
        public void PasswordProtectedPdfGetsLtvInBothOrders()
        {
            // The PDF is encrypted with the password "secret", which both the signer and ltv must
            // be given.
            PdfParameters parameters = PdfTests.Params(PdfTests.MakePdf(2, "secret"));
            parameters.isCypherPDF("secret");
            ResponseOcspCache cache = new ResponseOcspCache();
            CheckLtv(LtvVerify.ltv("1", PdfTests.SignOne(parameters).getResultado(), Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl(), ref cache, "secret", false), false, true, "secret");
            parameters = PdfTests.Params(PdfTests.MakePdf(2, "secret"));
            parameters.isCypherPDF("secret");
            // The second half asks for LTV during signing instead, and is checked as validation
            // data first.
            parameters.setLtv(Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl());
            CheckLtv(PdfTests.SignOne(parameters), false, false, "secret");
        }

        [Test]
        public void RefusedTimestampReportsS0716()
        {
            ResponseOcspCache cache = new ResponseOcspCache();
            // The refusal flag lives on the shared servers, so the finally block clears it even
            // when an assertion fails.
            Env.Servers.TsaRefuse = true;
            try
            {
                ProcessResponseSign response = LtvVerify.ltv("1", Signed(), Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl(), ref cache, null, false);
                Assert.IsFalse(response.isExito());
                Assert.AreEqual("S0716", response.getMessageResponse().First.Value.getCodigo());
            }
            finally
            {
                Env.Servers.TsaRefuse = false;
            }
        }

        [Test]
        public void StampDataAddsLtvToASignedPdf()
        {
            PdfParameters parameters = PdfTests.Params(Signed());
            parameters.setLtv(Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Crl());
            // stampData works on a PDF that is already signed and adds only LTV; the cast is
            // needed because it is a PdfSign member.
            List<ProcessResponseSign> responses = ((PdfSign)Env.Signer(SignFactory.PDF, parameters)).stampData();
            CheckLtv(responses[0], false, true);
        }

        [Test]
        public void SignDataWithLtvAndTimestamp()
        {
            PdfParameters parameters = PdfTests.Params(PdfTests.MakePdf(2));
            // A signature timestamp is requested along with LTV, here using OCSP.
            parameters.TimeStampSettings = PdfTests.Tsa();
            parameters.setLtv(Env.Pki.TsaCertsFolder, PdfTests.Tsa(), Env.Ocsp());
            CheckLtv(PdfTests.SignOne(parameters), true, false);
        }
    }
}
