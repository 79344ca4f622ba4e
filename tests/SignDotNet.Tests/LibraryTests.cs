/*
 * Tests the jobs that need no remote service: XML enveloping and detached signing, the CMS
 * envelope with Crypt and Decrypt, CypherData validation, the CertiToken password hash and
 * SignFactory's errors. SignXml signs one parameter set, asserts success and reparses the output,
 * and CheckSignature then verifies its first ds:Signature with the key carried in KeyInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using co.com.lorvoro.commons;
using co.com.lorvoro.crypt;
using co.com.lorvoro.listCertificate.model;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.sign.xml;
using NUnit.Framework;

namespace SignDotNet.Tests
{
    /// <summary>
    /// Jobs that run on the library's own code alone: XML enveloping and detached signing, the CMS
    /// envelope, the CertiToken password hash and SignFactory's errors.
    /// </summary>
    public class LibraryTests
    {
        private static XmlDocument SignXml(String type, SignatureParameters parameters)
        {
            parameters.setVerifyDocument(false);
            ProcessResponseSign response = Env.Signer(type, parameters).signData()[0];
            Assert.IsTrue(response.isExito(), Env.Messages(response));
            // Whitespace is kept, since changing it alters the canonical form and would break the
            // digests.
            XmlDocument signedDocument = new XmlDocument { PreserveWhitespace = true };
            signedDocument.LoadXml(Encoding.UTF8.GetString(response.getResultado()));
            return signedDocument;
        }

        private static bool CheckSignature(XmlDocument document)
        {
            SignedXml signedXml = new SignedXml(document);
            // Only the first ds:Signature in the document is checked.
            signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return signedXml.CheckSignature();
        }

        [TestCase("contenido")]
        [TestCase("")]
        public void XmlEnvelopingWrapsTheDocumentInASignatureThatVerifies(String tag)
        {
            // "año" checks that non-ASCII text keeps its UTF-8 form, and no revocation check is
            // given. The test runs once with the tag "contenido" and once with an empty tag.
            XmlParameters parameters = new XmlParameters(Encoding.UTF8.GetBytes("<factura><item>año</item><total>100</total></factura>"), null,
                Env.Certificate(Env.Pki.SignerP12), new[] { tag });
            XmlDocument signed = SignXml(SignFactory.XMLEnveloping, parameters);

            // Enveloping puts the signature at the root, with the document inside it.
            Assert.AreEqual("Signature", signed.DocumentElement.LocalName);
            StringAssert.Contains("<item>año</item><total>100</total>", signed.OuterXml);
            Assert.IsTrue(CheckSignature(signed));
        }

        [Test]
        public void XmlDetachedSignsTheReferencedDocument()
        {
            String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<nota>detached</nota>");
            // An absolute file URI is the reference the detached signature points to.
            XmlDetachedParameters parameters = new XmlDetachedParameters(null, Env.Certificate(Env.Pki.SignerP12), new Uri(file).AbsoluteUri);
            // The Mono runtime is detected by the presence of the Mono.Runtime type.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono's Reference refuses any URI that is neither empty nor "#...", so the signer reports it.
                parameters.setVerifyDocument(false);
                ProcessResponseSign refused = Env.Signer(SignFactory.XMLDetached, parameters).signData()[0];
                // The first message of the failed response must carry code S0207.
                Assert.AreEqual("S0207", refused.getMessageResponse().First.Value.getCodigo());
                return;
            }
            XmlDocument signed = SignXml(SignFactory.XMLDetached, parameters);

            Assert.IsTrue(CheckSignature(signed));
            // A detached reference is read again at check time, so rewriting the file makes the
            // same signature fail.
            File.WriteAllText(file, "<nota>cambiada</nota>");
            Assert.IsFalse(CheckSignature(signed));
        }

        [Test]
        public void CryptThenDecryptGivesBackTheText()
        {
            // The public certificate is the .cer beside the signer's .p12.
            byte[] certificate = File.ReadAllBytes(Path.ChangeExtension(Env.Pki.SignerP12, ".cer"));
            String envelope = new Crypt().crypDataWithPublicKey("confidencial ñandú", certificate);

            String clear = new Decrypt().decrypData(File.ReadAllBytes(Env.Pki.SignerP12), Env.Pki.Password, envelope);

            Assert.AreEqual("confidencial ñandú", clear);
            // The same envelope must not open with a different key pair.
            Assert.Catch(() => new Decrypt().decrypData(File.ReadAllBytes(Env.Pki.RevokedP12), Env.Pki.Password, envelope));
        }

        [Test]
        public void CypherDataValidateReportsMissingKeysAndPassword()
        {
            // A missing public key file throws FileNotFoundException, while a null byte array or
            // an empty password throws ArgumentNullException naming the missing argument.
            Assert.Throws<FileNotFoundException>(() => new CypherData(true, "/no/existe.cer", new byte[1], "clave").Validate());
            ArgumentNullException noPublicKey = Assert.Throws<ArgumentNullException>(() => new CypherData(true, (byte[])null, new byte[1], "clave").Validate());
            Assert.AreEqual("rawBytesPublicKey", noPublicKey.ParamName);
            ArgumentNullException noPassword = Assert.Throws<ArgumentNullException>(() => new CypherData(true, new byte[1], Env.Pki.SignerP12, "").Validate());
            Assert.AreEqual("passwordPrivateKey", noPassword.ParamName);
        }

        [Test]
        public void EntityRequestSendsTheSha256OfThePassword()
        {
            // Expected value: "{x-sha256}" followed by the Base64 of the 32-byte SHA-256 of the
            // UTF-8 password, that is 44 Base64 characters.
            String expected = "{x-sha256}" + Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("clave1001")));

            Assert.AreEqual(expected, new EntityRequest("1001", "clave1001").password);
            Exception empty = Assert.Catch(() => new EntityRequest("1001", ""));
            // An empty password is refused with a message starting with the S0300 text.
            StringAssert.StartsWith(SignException.getMessage("S0300"), empty.Message);
        }

        [Test]
        public void SignFactoryRefusesMissingOrForeignParameters()
        {
            // An empty parameter list is refused before any signer is built.
            Exception none = Assert.Catch(() => SignFactory.getSigner(SignFactory.PKCS7, new List<SignatureParameters>()));
            Assert.AreEqual("Se requiere por lo menos un conjunto de parámetros de firma.", none.Message);

            XmlParameters xml = new XmlParameters(Encoding.UTF8.GetBytes("<a/>"), null, null, new[] { "" });
            xml.setVerifyDocument(false);
            // XML parameters given for a PKCS#7 signer are refused.
            Exception foreign = Assert.Catch(() => Env.Signer(SignFactory.PKCS7, xml));
            Assert.AreEqual("Los parámetros de firma no corresponden al tipo de firma solicitado.", foreign.Message);

            // An unknown code gives no exception; its message ends with the exception type and the
            // code.
            StringAssert.EndsWith("(MissingResourceException) : X9999", SignException.getMessage("X9999"));
        }
    }
}
