/*
 * Runs PDF, PKCS#7 and XML signing through the remote CertiToken services and checks the
 * certificate-listing client, all against the shared test servers in Env. The helpers build
 * service configuration and user credentials from Env.Servers, and only the password changes
 * between calls, so a wrong password ("equivocada" or "mala") can provoke the service's refusal.
 * Each signing test gives parameter sets to Env.Signer with a SignFactory type and reads the
 * returned ProcessResponseSign list, which has one entry per parameter set, in order. Signing
 * refusals come back as failed responses, while listing refusals are thrown as SignException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.commons;
using co.com.lorvoro.listCertificate;
using co.com.lorvoro.listCertificate.model;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.sign.xml;
using NUnit.Framework;
using Org.BouncyCastle.Cms;
using System.Xml;

namespace SignDotNet.Tests
{
    /// <summary>
    /// Remote signing and the certificate list through the CertiToken stand-in services.
    /// </summary>
    public class CertiTokenTests
    {
        /// <summary>
        /// Both URLs come from the servers that Env starts lazily on first use, so the first test
        /// to call this also starts them.
        /// </summary>
        private static CertiTokenConfiguration Services()
        {
            return new CertiTokenConfiguration(Env.Servers.SignUrl, Env.Servers.ListUrl);
        }

        /// <summary>
        /// Serial and issuer are fixed to the configured signer, so every test signs with the same
        /// remote certificate whatever the password.
        /// </summary>
        private static CertificateFromCertiToken User(String password)
        {
            return new CertificateFromCertiToken(Env.Servers.CertiTokenUser, password, Env.Servers.SignerSerial, Env.Servers.SignerIssuer);
        }

        /// <summary>
        /// Each call builds a fresh one-page PDF with CRL-only revocation, so two calls give two
        /// separate documents.
        /// </summary>
        private static PdfParameters Pdf(String password)
        {
            return new PdfParameters(PdfTests.MakePdf(1), Env.Crl(), User(password), Services());
        }

        [Test]
        public void PdfCertiTokenSignsEveryDocumentAtTheService()
        {
            // Two parameter sets in one signer must give two responses, each checked on its own.
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.PDFCertiToken, Pdf(Env.Servers.CertiTokenPassword), Pdf(Env.Servers.CertiTokenPassword)).signData();

            Assert.AreEqual(2, responses.Count);
            foreach (ProcessResponseSign response in responses)
            {
                Assert.IsTrue(response.isExito(), Env.Messages(response));
                PdfTests.Verified(response.getResultado(), 1);
            }
        }

        [Test]
        public void PdfCertiTokenReportsTheServiceRefusal()
        {
            // A wrong password does not throw here; the signer returns a failed response, and
            // index 0 is the only one.
            ProcessResponseSign response = Env.Signer(SignFactory.PDFCertiToken, Pdf("equivocada")).signData()[0];

            Assert.IsFalse(response.isExito());
            // The service's own refusal text must reach the response messages that Env.Messages
            // joins.
            StringAssert.Contains("Las credenciales de autenticación no son correctas", Env.Messages(response));
        }

        [Test]
        public void Pkcs7CertiTokenSignsAndCoSigns()
        {
            byte[] content = Encoding.UTF8.GetBytes("contenido firmado en CertiToken");
            PKCS7Parameters first = new PKCS7Parameters(content, Env.Crl(), User(Env.Servers.CertiTokenPassword), Services(), true);
            Sign remote = Env.Signer(SignFactory.PKCS7CertiToken, first);
            // This output is fed back in below as the document to sign again.
            byte[] signed = remote.signData()[0].getResultado();
            // Each worker thread ends once its answer is stored.
            Thread[] threads = (Thread[])typeof(PKCS7SignHashCertiToken).GetField("threads", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(remote);
            // Join(5000) waits up to five seconds per thread, and All stops at the first one still
            // running. The threads come from the private instance field "threads" by reflection,
            // so renaming that field makes GetField return null and the test fail with a
            // NullReferenceException.
            Assert.IsTrue(threads.All(t => t.Join(5000)));

            // Passing an already signed CMS as content makes the second call add a signer rather
            // than wrap it again, which the count of 2 below confirms.
            PKCS7Parameters second = new PKCS7Parameters(signed, Env.Crl(), User(Env.Servers.CertiTokenPassword), Services(), true);
            ProcessResponseSign coSigned = Env.Signer(SignFactory.PKCS7CertiToken, second).signData()[0];

            Assert.IsTrue(coSigned.isExito(), Env.Messages(coSigned));
            CmsSignedData cms = new CmsSignedData(coSigned.getResultado());
            // The encapsulated content must still be the original bytes after co-signing.
            Assert.AreEqual(content, (byte[])cms.SignedContent.GetContent());
            Assert.AreEqual(2, cms.GetSignerInfos().Count);
            foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
            {
                // Each signer is checked against the certificate in the CMS that matches its
                // SignerID.
                foreach (Org.BouncyCastle.X509.X509Certificate certificate in cms.GetCertificates("Collection").GetMatches(signer.SignerID))
                {
                    Assert.IsTrue(signer.Verify(certificate));
                }
            }
        }

        [Test]
        public void XmlCertiTokenSignsEnvelopedAtTheServiceAndReportsItsRefusal()
        {
            byte[] xml = Encoding.UTF8.GetBytes("<factura><item Id=\"detalle\">Servicio</item><total>100</total></factura>");
            // "detalle" matches the Id attribute of item; the wrong set uses an empty tag and a
            // bad password. The services are set afterwards because this constructor takes none.
            XmlParameters right = new XmlParameters(xml, Env.Crl(), User(Env.Servers.CertiTokenPassword), new[] { "detalle" });
            XmlParameters wrong = new XmlParameters(xml, Env.Crl(), User("equivocada"), new[] { "" });
            right.setCertiTokenConf(Services());
            wrong.setCertiTokenConf(Services());

            // Both sets go in one call, and the second one's refusal must not stop the first from
            // succeeding.
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.XMLCertiToken, right, wrong).signData();

            Assert.IsTrue(responses[0].isExito(), Env.Messages(responses[0]));
            XmlDocument document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(responses[0].getResultado()));
            SignedXml signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // With no argument, CheckSignature uses the key found in the signature's KeyInfo.
            Assert.IsTrue(signedXml.CheckSignature());
            X509Certificate certificate = (X509Certificate)signedXml.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates[0];
            // The hex serial is trimmed of leading zeros so that it can equal the configured
            // serial.
            Assert.AreEqual(Env.Servers.SignerSerial, certificate.GetSerialNumberString().TrimStart('0'));
            Assert.IsFalse(responses[1].isExito());
            StringAssert.Contains("Las credenciales de autenticación no son correctas", Env.Messages(responses[1]));
        }

        [Test]
        public void ListCertificatesOfAUser()
        {
            EntityResponse response = new CertificateClient().GetListCertificates(new EntityRequest(Env.Servers.CertiTokenUser, Env.Servers.CertiTokenPassword), Services());

            Assert.IsTrue(response.IsSuccess);
            // The listed serial is upper-cased before comparison, so a hex serial in either case
            // matches.
            Assert.AreEqual(Env.Servers.SignerSerial, response.Entity.certificates[0].serial.ToUpperInvariant());
            Assert.AreEqual("Firmante Prueba", response.Entity.certificates[0].cn);
        }

        [Test]
        public void ListCertificatesRefusesWrongCredentialsUnknownAndEmptyUsers()
        {
            CertificateClient client = new CertificateClient();
            // Unlike signing, listing throws SignException with the service's message, which names
            // the user.
            SignException wrong = Assert.Throws<SignException>(() => client.GetListCertificates(new EntityRequest("1001", "mala"), Services()));
            Assert.AreEqual("Las credenciales de autenticación no son correctas para el usuario: 1001", wrong.Message);
            SignException unknown = Assert.Throws<SignException>(() => client.GetListCertificates(new EntityRequest("9999", "x"), Services()));
            Assert.AreEqual("No existe el usuario ingresado: 9999", unknown.Message);
            // An empty user is refused with its own message; Assert.Catch accepts any exception
            // type.
            Assert.AreEqual("El usuario no puede estar vacío.", Assert.Catch(() => client.GetListCertificates(new EntityRequest("", "x"), Services())).Message);
        }
    }
}
