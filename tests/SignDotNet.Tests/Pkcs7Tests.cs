/*
 * Exercises CMS signing through SignFactory.PKCS7 and PKCS7Hash. It covers attached and detached
 * signatures, co-signing an existing CMS, stream signing into temporary files, and the getHashs
 * and joinPKCS7Signatures round trip with an outside signer. Params pairs the data with a
 * revocation checker (the CRL one by default) and a PKCS#12 certificate, and Sign insists on a
 * single response. Results are parsed back with BouncyCastle to count signers or recover the
 * content, or passed to PKCS7SignVerify. The revocation cases check which message code comes back:
 * VS01 for changed content, VS02 for an expired certificate, VS03 for revocation by CRL, VS04 for
 * revocation by OCSP, VS05 when the CRL gives no answer, and VS06 for input that is not CMS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;
using NUnit.Framework;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;

namespace SignDotNet.Tests
{
    [TestFixture]
    public class Pkcs7Tests
    {
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("Documento de prueba para firmar");
        /// <summary>
        /// Temporary folder unique to the run. It is created once before the tests and deleted with
        /// its contents afterwards.
        /// </summary>
        private string dir;

        [OneTimeSetUp]
        public void SetUp() { dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pkcs7-" + Guid.NewGuid().ToString("N"))).FullName; }

        [OneTimeTearDown]
        public void TearDown() { Directory.Delete(dir, true); }

        private static ProcessResponseSign Sign(string type, PKCS7Parameters p)
        {
            List<ProcessResponseSign> result = Env.Signer(type, p).signData();
            Assert.AreEqual(1, result.Count);
            return result[0];
        }

        /// <summary>
        /// attached chooses whether the content is embedded in the CMS. rev defaults to Env.Crl()
        /// and p12 to the signer's file.
        /// </summary>
        private static PKCS7Parameters Params(byte[] data, bool attached, string p12 = null, RevocationVerify rev = null)
        {
            return new PKCS7Parameters(data, rev ?? Env.Crl(), Env.Certificate(p12 ?? Env.Pki.SignerP12), null, attached);
        }

        /// <summary>
        /// The number of SignerInfos, that is, how many signatures or co-signatures the CMS holds.
        /// </summary>
        private static int Signers(byte[] cms) { return new CmsSignedData(cms).GetSignerInfos().Count; }

        /// <summary>
        /// Only for attached CMS: with detached output SignedContent is null.
        /// </summary>
        private static byte[] Clear(CmsSignedData cms)
        {
            MemoryStream ms = new MemoryStream();
            cms.SignedContent.Write(ms);
            return ms.ToArray();
        }

        [Test]
        public void SignData_Attached_CoSigned_Verified()
        {
            ProcessResponseSign first = Sign(SignFactory.PKCS7, Params(Content, true));
            Assert.IsTrue(first.isExito(), Env.Messages(first));
            // Passing the first result back in as data makes this call co-sign, checked with OCSP
            // this time. The result has two signers over the unchanged original content.
            ProcessResponseSign second = Sign(SignFactory.PKCS7, Params(first.getResultado(), true, rev: Env.Ocsp()));
            Assert.IsTrue(second.isExito(), Env.Messages(second));
            CmsSignedData cms = new CmsSignedData(second.getResultado());
            Assert.AreEqual(2, cms.GetSignerInfos().Count);
            CollectionAssert.AreEqual(Content, Clear(cms));
        }

        [Test]
        public void SignData_Detached_VerifiedAndTamperedContentReported()
        {
            ProcessResponseSign r = Sign(SignFactory.PKCS7, Params(Content, false, rev: Env.Ocsp()));
            Assert.IsTrue(r.isExito(), Env.Messages(r));
            // Detached output holds no content.
            Assert.IsNull(new CmsSignedData(r.getResultado()).SignedContent);
            // Checking the signature against other bytes must yield exactly one message, VS01.
            List<MessageResponse> bad = PKCS7SignVerify.verifyPKCS7(r.getResultado(), Encoding.UTF8.GetBytes("otro"), Env.Crl(), false);
            Assert.AreEqual("VS01", bad.Single().getCodigo());
        }

        [TestCase("revoked", "CRL_ONLY", "VS03")]
        [TestCase("revoked", "OCSP_ONLY", "VS04")]
        [TestCase("expired", "CRL_ONLY", "VS02")]
        public void SignData_BadCertificate_UnsuccessfulNamingWhy(string who, string type, string code)
        {
            // The validation date is now and the CRLs come from the PKI's folder; type picks CRL
            // or OCSP checking.
            RevocationVerify rev = new RevocationVerify(type, DateTime.Now, Env.Pki.CrlFolder);
            ProcessResponseSign r = Sign(SignFactory.PKCS7, Params(Content, true, Path.Combine(Env.Pki.Folder, who + ".p12"), rev));
            Assert.IsFalse(r.isExito());
            Assert.IsNull(r.getResultado());
            // Has.Member only needs the code among the messages; other messages may come with it.
            Assert.That(r.getMessageResponse().Select(m => m.getCodigo()), Has.Member(code), Env.Messages(r));
        }

        // CRL folder missing: CRL_ONLY cannot answer, CRL_OCSP falls back to OCSP; a validation
        // date before the revocation passes.
        [TestCase("CRL_ONLY", "/sin/crl", "signer", 0, "VS05")]
        [TestCase("CRL_OCSP", "/sin/crl", "revoked", 0, "VS04")]
        [TestCase("OCSP_CRL", null, "revoked", -3, null)]
        public void SignData_RevocationSources(string type, string crlFolder, string who, int hours, string code)
        {
            // hours shifts the validation date; -3 in the OCSP_CRL case expects no message at all.
            // A folder that does not exist stands for the missing CRL folder.
            RevocationVerify rev = new RevocationVerify(type, DateTime.Now.AddHours(hours), crlFolder ?? Env.Pki.CrlFolder);
            ProcessResponseSign r = Sign(SignFactory.PKCS7, Params(Content, true, Path.Combine(Env.Pki.Folder, who + ".p12"), rev));
            // SingleOrDefault yields null when there are no messages and throws when there is more
            // than one, so each case allows at most one code.
            Assert.AreEqual(code, r.getMessageResponse().Select(m => m.getCodigo()).SingleOrDefault(), Env.Messages(r));
        }

        [Test]
        public void SignStream_ThenCoSignStream_ReadableCms()
        {
            string input = Path.Combine(dir, "in.txt"), signedOnce = Path.Combine(dir, "once.p7m"), signedTwice = Path.Combine(dir, "twice.p7m");
            File.WriteAllBytes(input, Content);
            Sign signer = Env.Signer(SignFactory.PKCS7, new PKCS7Parameters(File.OpenRead(input), File.Create(signedOnce), Env.Crl(), Env.Certificate(Env.Pki.SignerP12), null, true));
            Assert.IsTrue(signer.signStream().Single().isExito());
            // The second signer reads once.p7m, so the first signStream must have finished writing
            // it by now.
            signer = Env.Signer(SignFactory.PKCS7, new PKCS7Parameters(File.OpenRead(signedOnce), File.Create(signedTwice), Env.Crl(), Env.Certificate(Env.Pki.SignerP12), null, true));
            // signStream(true) over a signed input gives twice.p7m, which the count below expects
            // to hold two signers.
            Assert.IsTrue(signer.signStream(true).Single().isExito());
            Assert.AreEqual(1, Signers(File.ReadAllBytes(signedOnce)));
            Assert.AreEqual(2, Signers(File.ReadAllBytes(signedTwice)));
            using (FileStream fs = File.OpenRead(signedTwice))
            {
                // An empty list from verifyPKCS7 means no problem was found.
                CollectionAssert.IsEmpty(PKCS7SignVerify.verifyPKCS7(fs, null, Env.Ocsp(), true));
            }
        }

        [Test]
        public void GetHashs_JoinExternalSignatures_PlainAndSignedInput()
        {
            byte[] signedInput = Sign(SignFactory.PKCS7, Params(Content, true)).getResultado();
            // One signer over two documents: the plain content and a CMS already signed over the
            // same content.
            PKCS7SignHash signer = (PKCS7SignHash)Env.Signer(SignFactory.PKCS7Hash, Params(Content, true), Params(signedInput, true));
            // Entries end with '%'; TrimEnd drops the final separator so the split gives exactly
            // one piece per document.
            string[] hashes = signer.getHashs().TrimEnd('%').Split('%');
            Assert.AreEqual(2, hashes.Length);
            // The hashes match because both documents carry the same content bytes.
            Assert.AreEqual(hashes[0], hashes[1]);
            // Only the base64 part before '$' is signed outside. Each signature is followed by '%'
            // so they stay in document order.
            string signatures = string.Concat(hashes.Select(h => Convert.ToBase64String(ExternalSign(Convert.FromBase64String(h.Split('$')[0]))) + "%"));
            List<ProcessResponseSign> joined = signer.joinPKCS7Signatures(signatures);
            // The plain input yields one signer and the signed input gains a second.
            Assert.AreEqual(new[] { 1, 2 }, joined.Select(j => Signers(j.getResultado())).ToArray());
            foreach (ProcessResponseSign j in joined)
            {
                CollectionAssert.IsEmpty(PKCS7SignVerify.verifyPKCS7(j.getResultado(), null, Env.Ocsp(), true));
            }
            // Base64 that holds no CMS: each document still gets its own failed response.
            CollectionAssert.AreEqual(new[] { "S0721", "S0721" }, signer.joinPKCS7Signatures("AAAA%AAAA%").Select(j => j.getMessageResponse().First.Value.getCodigo()).ToArray());
        }

        [Test]
        public void SignHash_SignData_WithAndWithoutFileName()
        {
            PKCS7SignHash joiner = (PKCS7SignHash)Env.Signer(SignFactory.PKCS7Hash, Params(Content, true));
            // The hash part of the single entry, taken before '$'.
            byte[] hash = Convert.FromBase64String(joiner.getHashs().Split('$')[0]);
            // The hash itself is signed detached with a file name set. The joiner then accepts
            // that signature as if it came from outside.
            PKCS7Parameters named = Params(hash, false);
            named.FileNameAndExtension = "documento.txt";
            ProcessResponseSign hashSignature = Sign(SignFactory.PKCS7Hash, named);
            byte[] joined = joiner.joinPKCS7Signatures(Convert.ToBase64String(hashSignature.getResultado()) + "%").Single().getResultado();
            CollectionAssert.IsEmpty(PKCS7SignVerify.verifyPKCS7(joined, null, Env.Crl(), true));

            // Signing with a CertificateFromCertiToken built from these arguments is expected to
            // fail with S0300.
            PKCS7Parameters remote = new PKCS7Parameters(hash, Env.Crl(), new CertificateFromCertiToken("1001", "clave", "1", "CN=CA"), null, false);
            remote.FileNameAndExtension = "documento.txt";
            Assert.AreEqual("S0300", Sign(SignFactory.PKCS7Hash, remote).getMessageResponse().First.Value.getCodigo());

            // Without a file name and with attached output, the same signer type embeds the
            // content, and Clear recovers it unchanged.
            ProcessResponseSign plain = Sign(SignFactory.PKCS7Hash, Params(Content, true));
            CollectionAssert.AreEqual(Content, Clear(new CmsSignedData(plain.getResultado())));
            CollectionAssert.IsEmpty(PKCS7SignVerify.verifyPKCS7(plain.getResultado(), null, Env.Crl(), true));
        }

        [Test]
        public void SignHash_SignStream_FromP12Path()
        {
            string input = Path.Combine(dir, "hin.txt"), output = Path.Combine(dir, "hout.p7m");
            File.WriteAllBytes(input, Content);
            // CertificateFromPath takes the p12 path and password directly instead of going
            // through Env.Certificate.
            PKCS7Parameters p = new PKCS7Parameters(File.OpenRead(input), File.Create(output), Env.Crl(), new CertificateFromPath(Env.Pki.SignerP12, Env.Pki.Password), null, true);
            ProcessResponseSign r = Env.Signer(SignFactory.PKCS7Hash, p).signStream().Single();
            Assert.IsTrue(r.isExito(), Env.Messages(r));
            CmsSignedData cms = new CmsSignedData(File.ReadAllBytes(output));
            CollectionAssert.AreEqual(Content, Clear(cms));
            // The single signer must use SHA-256 as its digest algorithm.
            Assert.AreEqual(NistObjectIdentifiers.IdSha256.Id, cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single().DigestAlgOid);

            // A PKCS#12 file whose first entry holds only a certificate.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // The certificate-only alias is stored first, then the key entry with a chain of the
            // signer and CA certificates.
            store.SetCertificateEntry("autoridad", new X509CertificateEntry(Env.Pki.CaCert));
            store.SetKeyEntry("firmante", new AsymmetricKeyEntry(Env.Pki.Signer.Key), new[] { new X509CertificateEntry(Env.Pki.Signer.Cert), new X509CertificateEntry(Env.Pki.CaCert) });
            string p12 = Path.Combine(dir, "ca-first.p12");
            using (FileStream fs = File.Create(p12)) store.Save(fs, Env.Pki.Password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
            Pkcs12Store loaded = new Pkcs12Store(new MemoryStream(File.ReadAllBytes(p12)), Env.Pki.Password.ToCharArray());
            // Confirms the reloaded store lists the certificate-only alias first. The success
            // below shows that CertificateFromPath finds the key entry even when it comes second.
            Assert.IsFalse(loaded.IsKeyEntry(loaded.Aliases.Cast<string>().First()));
            p = new PKCS7Parameters(File.OpenRead(input), File.Create(Path.Combine(dir, "hout2.p7m")), Env.Crl(), new CertificateFromPath(p12, Env.Pki.Password), null, true);
            r = Env.Signer(SignFactory.PKCS7Hash, p).signStream().Single();
            Assert.IsTrue(r.isExito(), Env.Messages(r));
        }

        [Test]
        public void VerifyPkcs7_NotCms_Reported()
        {
            List<MessageResponse> messages = PKCS7SignVerify.verifyPKCS7(Content, null, Env.Crl(), true);
            // Plain text is not CMS: one VS06 message comes back and no exception is thrown.
            Assert.AreEqual("VS06", messages.Single().getCodigo());
        }

        // What an external signer does with the SHA-1 hash: a detached CMS whose messageDigest is the hash.
        private static byte[] ExternalSign(byte[] hash)
        {
            // messageDigest is preset to the given hash. The default table generator leaves a
            // supplied messageDigest in place, so the signature covers that hash and no content is
            // needed.
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(hash))));
            CmsSignedDataGenerator gen = new CmsSignedDataGenerator();
            gen.AddSigner(Env.Pki.Signer.Key, Env.Pki.Signer.Cert, CmsSignedDataGenerator.DigestSha1,
                new DefaultSignedAttributeTableGenerator(new AttributeTable(v)), null);
            gen.AddCertificates(Org.BouncyCastle.X509.Store.X509StoreFactory.Create("Certificate/Collection",
                new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(new[] { Env.Pki.Signer.Cert })));
            // With null content and false, the output is a detached CMS of type data with nothing
            // embedded.
            return gen.Generate(CmsSignedDataGenerator.Data, null, false).GetEncoded();
        }
    }
}
