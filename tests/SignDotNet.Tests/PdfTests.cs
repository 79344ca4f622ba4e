/*
 * Exercises PDF signing from start to finish. MakePdf builds plain or password-protected inputs
 * with the iTextSharp port (aliases LT and L). Params wraps each input with the CRL checker and a
 * PKCS#12 certificate from Env, and SignOne, or a signer built by hand, returns the signed bytes.
 * Verified reopens every result, checks each signature or document timestamp against its byte
 * ranges, and checks that the last one covers the whole file. The tests then read the signature
 * dictionary, page annotations or stream bytes to confirm what the parameters asked for. A test
 * case source checks that bad parameters are refused with S0105.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.interoperabilidad;
using co.com.lorvoro.sign.pdf;
using iTextSharpCert.text.pdf;
using NUnit.Framework;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509.Store;
using Rectangle = iTextSharpCert.text.Rectangle;
using LT = iTextSharp.text;
using L = iTextSharp.text.pdf;

namespace SignDotNet.Tests
{
    [TestFixture]
    public class PdfTests
    {
        /// <summary>
        /// Image bytes decoded once and shared by the visible-signature tests and the
        /// invalid-parameter cases.
        /// </summary>
        internal static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>
        /// Writes one paragraph per page, so pages=3 gives pages reading Page 1 to Page 3. The
        /// multi-document test relies on the page count equalling the pages argument.
        /// </summary>
        internal static byte[] MakePdf(int pages, String password = null)
        {
            MemoryStream ms = new MemoryStream();
            LT.Document doc = new LT.Document();
            L.PdfWriter writer = L.PdfWriter.GetInstance(doc, ms);
            if (password != null)
            {
                // The same ASCII password is both user and owner password, with permissions 0 and
                // 128-bit standard encryption. It has to be set before doc.Open.
                writer.SetEncryption(Encoding.ASCII.GetBytes(password), Encoding.ASCII.GetBytes(password), 0, L.PdfWriter.STANDARD_ENCRYPTION_128);
            }
            doc.Open();
            for (int i = 1; i <= pages; i++)
            {
                doc.Add(new LT.Paragraph("Page " + i));
                doc.NewPage();
            }
            // Closing the document flushes the writer into ms. MemoryStream.ToArray still returns
            // the bytes after the stream has been closed.
            doc.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// A null p12 falls back to the signer's PKCS#12 from Env.Pki. The revocation test passes
        /// RevokedP12 instead.
        /// </summary>
        internal static PdfParameters Params(byte[] pdf, String p12 = null)
        {
            return new PdfParameters(pdf, Env.Crl(), Env.Certificate(p12 ?? Env.Pki.SignerP12));
        }

        /// <summary>
        /// Fails the test unless the PDF signer returns exactly one response and that response
        /// reports success. Env.Messages supplies the failure text.
        /// </summary>
        internal static ProcessResponseSign SignOne(PdfParameters parameters)
        {
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.PDF, parameters).signData();
            Assert.AreEqual(1, responses.Count);
            Assert.IsTrue(responses[0].isExito(), Env.Messages(responses[0]));
            return responses[0];
        }

        /// <summary>Opens the PDF again with the LGPL port and checks every signature; returns the reader.</summary>
        internal static L.PdfReader Verified(byte[] pdf, int signatures, String password = null, bool lastCoversAll = true)
        {
            // The password is turned into ASCII bytes, the same way MakePdf sets it.
            L.PdfReader reader = password == null ? new L.PdfReader(pdf) : new L.PdfReader(pdf, Encoding.ASCII.GetBytes(password));
            IList<String> names = reader.AcroFields.GetSignatureNames();
            // The count must match exactly, so a signer that added a stray signature field would
            // fail here.
            Assert.AreEqual(signatures, names.Count);
            foreach (String name in names)
            {
                L.PdfDictionary sig = reader.AcroFields.GetSignatureDictionary(name);
                // Entries whose SubFilter is not ETSI.RFC3161 go through the port's own
                // verification. Only document timestamps fall through to the manual check below.
                if (!new L.PdfName("ETSI.RFC3161").Equals(sig.GetAsName(L.PdfName.Subfilter)))
                {
                    Assert.IsTrue(reader.AcroFields.VerifySignature(name).Verify(), name);
                    continue;
                }
                // The port does not check document timestamps: the token must cover the signed byte ranges.
                Org.BouncyCastle.Tsp.TimeStampToken token = new Org.BouncyCastle.Tsp.TimeStampToken(new CmsSignedData(sig.GetAsString(L.PdfName.Contents).GetOriginalBytes()));
                // Validating against the certificate whose ID matches the token's SignerID checks
                // the token's own signature.
                token.Validate(token.GetCertificates("Collection").GetMatches(token.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().First());
                // ByteRange is offset, length, offset, length: the two stretches of the file on
                // either side of the Contents hole. For example, [0, 840, 9034, 512] hashes bytes
                // 0 to 839 and then 9034 to 9545.
                int[] range = sig.GetAsArray(L.PdfName.Byterange).ArrayList.Select(o => ((L.PdfNumber)o).IntValue).ToArray();
                // The digest algorithm is taken from the token's message imprint, so the check
                // works for whatever hash the authority used.
                Org.BouncyCastle.Crypto.IDigest digest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(token.TimeStampInfo.MessageImprintAlgOid);
                digest.BlockUpdate(pdf, range[0], range[1]);
                digest.BlockUpdate(pdf, range[2], range[3]);
                CollectionAssert.AreEqual(Org.BouncyCastle.Security.DigestUtilities.DoFinal(digest), token.TimeStampInfo.GetMessageImprintDigest(), name);
            }
            // Only the last signature is checked for whole-document coverage. Pass
            // lastCoversAll=false when data is expected after it.
            Assert.AreEqual(lastCoversAll, reader.AcroFields.SignatureCoversWholeDocument(names.Last()));
            return reader;
        }

        /// <summary>
        /// Picks the last name the port lists; with a single signature that is the only one.
        /// </summary>
        private static L.PdfDictionary SignatureDictionary(L.PdfReader reader)
        {
            return reader.AcroFields.GetSignatureDictionary(reader.AcroFields.GetSignatureNames().Last());
        }

        /// <summary>
        /// Counts entries in the page's Annots array, or 0 when the page has none. The
        /// visible-signature tests read this as the widget count, though any annotation would be
        /// counted.
        /// </summary>
        private static int Widgets(L.PdfReader reader, int page)
        {
            L.PdfArray annots = reader.GetPageN(page).GetAsArray(L.PdfName.Annots);
            return annots == null ? 0 : annots.Size;
        }

        [Test]
        public void SignatureDictionaryHoldsReasonLocationBiometricDataMetadataAndEventEntry()
        {
            PdfParameters parameters = Params(MakePdf(2));
            // Reason comes first and location second, as the Reason and Location asserts below
            // show.
            parameters.setInformation("Approval", "Bogota");
            parameters.setBiometricData(new List<byte[]> { Encoding.ASCII.GetBytes("pen-pressure") });
            parameters.setMetadata(new List<byte[]> { Encoding.ASCII.GetBytes("contract-17") });
            PdfSign signer = (PdfSign)Env.Signer(SignFactory.PDF, parameters);
            // SigEvent must be set on the cast signer before signData. The test expects a text
            // entry named by the event's Name that holds its Xml.
            signer.SigEvent = new MySignatureEvent { Name = "LorvoroXml", Xml = "<a>1</a>" };
            List<ProcessResponseSign> responses = signer.signData();
            Assert.IsTrue(responses[0].isExito(), Env.Messages(responses[0]));

            L.PdfDictionary sig = SignatureDictionary(Verified(responses[0].getResultado(), 1));
            Assert.AreEqual("Approval", sig.GetAsString(L.PdfName.Reason).ToUnicodeString());
            Assert.AreEqual("Bogota", sig.GetAsString(L.PdfName.Location).ToUnicodeString());
            Assert.AreEqual("<a>1</a>", sig.GetAsString(new L.PdfName("LorvoroXml")).ToUnicodeString());
            // Biometric data and metadata share one sub-dictionary. The first item of each list is
            // read back under a key ending in 1.
            L.PdfDictionary extra = sig.GetAsDict(new L.PdfName("ElectronicSignatureLorvoro"));
            // ToString gives the raw string bytes as text, which is enough for these ASCII values.
            Assert.AreEqual("pen-pressure", extra.GetAsString(new L.PdfName("BiometricData1")).ToString());
            Assert.AreEqual("contract-17", extra.GetAsString(new L.PdfName("Metadata1")).ToString());
        }

        [Test]
        public void VisibleSignatureFromOneImage()
        {
            PdfParameters parameters = Params(MakePdf(2));
            // Field Firma1 goes on page 2 of 2 with corners at 50,50 and 250,120. The certificate
            // read from CerPath is passed in for the name-and-description rendering.
            parameters.setImageSettings("Firma1", Png, new Rectangle(50, 50, 250, 120), 2, false, null, new System.Security.Cryptography.X509Certificates.X509Certificate(Env.Pki.Signer.CerPath), PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);
            L.PdfReader reader = Verified(SignOne(parameters).getResultado(), 1);
            Assert.AreEqual("Firma1", reader.AcroFields.GetSignatureNames()[0]);
            // One annotation on page 2 shows the widget landed on the requested page.
            Assert.AreEqual(1, Widgets(reader, 2));
        }

        [Test]
        public void VisibleSignatureFromImageSettingsOverSeveralPages()
        {
            PdfParameters parameters = Params(MakePdf(3));
            // Settings drawn in GRAPHIC mode on page 1; their description text must not appear
            // anywhere in the output.
            ImageSettings image = new ImageSettings("Firma1", Png, new Rectangle(50, 50, 250, 120), 1, false, "First mark", null, PdfSignatureAppearance.RenderingMode.GRAPHIC);
            // Text-only settings with no image, rendered as DESCRIPTION.
            ImageSettings text = new ImageSettings("Firma2", null, new Rectangle(300, 50, 500, 120), 1, false, "Second mark", null, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
            // SignPages lists pages 2 and 3 for the text settings.
            text.SignPages = new[] { 2, 3 };
            parameters.setImageSettings(new LinkedList<ImageSettings>(new[] { image, text }));
            // Still one signature: several appearances do not add signature fields.
            L.PdfReader reader = Verified(SignOne(parameters).getResultado(), 1);
            Assert.AreEqual(1, Widgets(reader, 1));
            // The description is written into page 3's content as a PDF string literal, hence the
            // parentheses. ISO-8859-1 maps each byte to one char, so the search runs over the raw
            // bytes.
            StringAssert.Contains("(Second mark)", Encoding.GetEncoding("ISO-8859-1").GetString(reader.GetPageContent(3)));
            // GRAPHIC draws the image with no text, in the signature's widget too.
            String streams = String.Concat(Enumerable.Range(1, reader.XrefSize - 1).Select(reader.GetPdfObject).OfType<L.PrStream>().Select(stream => Encoding.GetEncoding("ISO-8859-1").GetString(L.PdfReader.GetStreamBytes(stream))));
            StringAssert.DoesNotContain("First mark", streams);
        }
        [Test]
        public void EncryptsTheOutput()
        {
            PdfParameters parameters = Params(MakePdf(2));
            // The result must open with secret, which Verified passes as the password.
            parameters.setEncryption(0, "secret", true);
            L.PdfReader reader = Verified(SignOne(parameters).getResultado(), 1, "secret");
            Assert.IsTrue(reader.IsEncrypted());
        }

        [Test]
        public void SignsAPasswordProtectedInput()
        {
            PdfParameters parameters = Params(MakePdf(2, "secret"));
            // Hands the input's password to the signer. The WrongPassword case below shows that a
            // wrong one is refused with S0105.
            parameters.isCypherPDF("secret");
            Verified(SignOne(parameters).getResultado(), 1, "secret");
        }

        /// <summary>
        /// Records each parameter object passed to OnSignFinished; the other callbacks do nothing.
        /// </summary>
        private class Listener : SignProcessListener
        {
            internal readonly List<SignatureParameters> Finished = new List<SignatureParameters>();
            public void OnBeforeRequestAuthentication() { }
            public void OnAuthenticationSuccess() { }
            public void OnAuthenticationFailed() { }
            public void OnSignFinished(SignatureParameters signatureParameters) { Finished.Add(signatureParameters); }
            public void OnTimestampFinished(SignatureParameters signatureParameters) { }
        }

        [Test]
        public void SignsSeveralDocumentsInOneCallTellingTheListener()
        {
            // A one-page and a three-page input, so each result's page count shows which input it
            // came from.
            List<SignatureParameters> documents = new List<SignatureParameters> { Params(MakePdf(1)), Params(MakePdf(3)) };
            Listener listener = new Listener();
            List<ProcessResponseSign> responses = SignFactory.getSigner(SignFactory.PDF, documents, listener).signData();
            Assert.AreEqual(2, responses.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.IsTrue(responses[i].isExito(), Env.Messages(responses[i]));
                // i*2+1 gives 1 and then 3, so the responses must come back in input order.
                Assert.AreEqual(i * 2 + 1, Verified(responses[i].getResultado(), 1).NumberOfPages);
                // Contains compares with Equals, so each input's parameters must be among those
                // reported to OnSignFinished.
                CollectionAssert.Contains(listener.Finished, documents[i]);
            }
        }

        [Test]
        public void JoinsSignaturesMadeElsewhereOverTheHashes()
        {
            // The signer is built but signData is never called; getHashs exposes what has to be
            // signed elsewhere.
            PdfSign signer = (PdfSign)Env.Signer(SignFactory.PDF, Params(MakePdf(2)));
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            // A BouncyCastle generator with the signer's key and a SHA-1 digest acts as the
            // outside signer.
            generator.AddSigner(Env.Pki.Signer.Key, Env.Pki.Signer.Cert, CmsSignedGenerator.DigestSha1);
            generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { Env.Pki.Signer.Cert })));
            String signatures = "";
            // The hashes are base64 separated by '%'. RemoveEmptyEntries drops the empty piece a
            // trailing separator leaves.
            foreach (String hash in signer.getHashs().Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each hash is signed as encapsulated content (true). Each signature is appended
                // with '%' so the list keeps the hash order.
                signatures += Convert.ToBase64String(generator.Generate(new CmsProcessableByteArray(Convert.FromBase64String(hash)), true).GetEncoded()) + "%";
            }
            List<ProcessResponseSign> responses = signer.joinPDFSignatures(signatures);
            Assert.IsTrue(responses[0].isExito(), Env.Messages(responses[0]));
            Verified(responses[0].getResultado(), 1);
        }

        internal static TSAProperties Tsa()
        {
            // The null argument sits where the XAdES tests pass a policy OID. The message imprint
            // uses SHA-256.
            return new TSAProperties(Env.Servers.TsaUrl, null, "SHA-256", new TSAUserPassAuthentication(Env.Servers.TsaUser, Env.Servers.TsaPassword));
        }

        [Test]
        public void SignatureCarriesATimestampToken()
        {
            PdfParameters parameters = Params(MakePdf(2));
            parameters.TimeStampSettings = Tsa();
            L.PdfReader reader = Verified(SignOne(parameters).getResultado(), 1);
            // Contents holds the CMS signature; GetOriginalBytes gives its bytes before any
            // decryption.
            byte[] contents = SignatureDictionary(reader).GetAsString(L.PdfName.Contents).GetOriginalBytes();
            SignerInformation signer = new CmsSignedData(contents).GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
            // The token is the first value of the signer's unsigned id-aa-signatureTimeStampToken
            // attribute.
            Org.BouncyCastle.Tsp.TimeStampToken token = new Org.BouncyCastle.Tsp.TimeStampToken(new CmsSignedData(signer.UnsignedAttributes[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken].AttrValues[0].GetEncoded()));
            token.Validate(token.GetCertificates("Collection").GetMatches(token.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().First());
            // The imprint must be the SHA-256 of the signature value, so the stamp covers the
            // signature, not the document.
            CollectionAssert.AreEqual(Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA-256", signer.GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());
        }

        [Test]
        public void RevokedCertificateComesBackUnsuccessful()
        {
            // A revoked certificate does not throw. The response reports failure with messages and
            // carries no bytes.
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.PDF, Params(MakePdf(1), Env.Pki.RevokedP12)).signData();
            Assert.IsFalse(responses[0].isExito());
            Assert.IsNull(responses[0].getResultado());
            Assert.IsNotEmpty(responses[0].getMessageResponse());
        }

        /// <summary>
        /// Each case builds its parameters inside a Func, so exceptions thrown by the setters are
        /// caught by Assert.Catch along with those from Env.Signer.
        /// </summary>
        private static IEnumerable<TestCaseData> InvalidParameters()
        {
            yield return new TestCaseData((Func<PdfParameters>)(() => Params(Encoding.ASCII.GetBytes("not a pdf")))).SetName("NotAPdf");
            // The input is encrypted with one password and the signer is given another.
            yield return new TestCaseData((Func<PdfParameters>)(() => { PdfParameters p = Params(MakePdf(1, "right")); p.isCypherPDF("wrong"); return p; })).SetName("WrongPassword");
            // Visible settings with an empty field name.
            yield return new TestCaseData((Func<PdfParameters>)(() => { PdfParameters p = Params(MakePdf(1)); p.setImageSettings("", Png, new Rectangle(0, 0, 9, 9), 1, false, "x", null, PdfSignatureAppearance.RenderingMode.GRAPHIC); return p; })).SetName("VisibleWithoutFieldName");
            // Page 0, below the first page.
            yield return new TestCaseData((Func<PdfParameters>)(() => { PdfParameters p = Params(MakePdf(1)); p.setImageSettings("F", Png, new Rectangle(0, 0, 9, 9), 0, false, "x", null, PdfSignatureAppearance.RenderingMode.GRAPHIC); return p; })).SetName("PageBelowOne");
            // Output encryption asked for with an empty password.
            yield return new TestCaseData((Func<PdfParameters>)(() => { PdfParameters p = Params(MakePdf(1)); p.setEncryption(0, "", true); return p; })).SetName("EmptyEncryptionPassword");
        }

        [TestCaseSource(nameof(InvalidParameters))]
        public void InvalidParametersAreReportedWithS0105(Func<PdfParameters> parameters)
        {
            // Catch accepts any exception type; only the message prefix is compared with
            // SignException's text for S0105.
            Exception e = Assert.Catch(() => Env.Signer(SignFactory.PDF, parameters()));
            StringAssert.StartsWith(SignException.getMessage("S0105"), e.Message);
        }
    }
}
