/*
 * NUnit tests for XML enveloped signing. Each test builds a certificate configuration, wraps the
 * input XML, the revocation settings and the element id list in XmlParameters, and passes a
 * one-item list to the signer that SignFactory returns for XMLEnveloped. setup rebuilds the static
 * paths before every test. The tests differ in where the certificate comes from (PKCS#12 bytes, an
 * X509Certificate2, or CertificateManagement) and in what they expect: a saved file, error code
 * S0105, or a password error.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml.Serialization;

using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign.xml;
using System.IO;
using co.com.lorvoro.keystore;

namespace TestProject1.source.co.com.lorvoro.sign.xmlTest
{
    [TestFixture]  
    public class XmlEnvelopedTest
    {
        private static String pkcs12Path;
        private static String pkcs12PasswordString;
        private static String pkcs12Path2;
        private static String pkcs12Password2;
        private static String pkcs12Password;
        private static String alias;
        private static String pkcs12PathRevocado;
        private static String pkcs12PasswordRevocado;
        private static String pkcs12PathVencido;
        private static String pkcs12PasswordVencido;
        private static String fileToSignPath;
        private static String fileToSignName;
        private static String signedFilePath;
        private static String signedFileAttachedName;
        private static String signedFileEnvelopedName;
        private static String signedFileEnvelopedXmlName;
        private static String fileToCoSignAttachedPath;
        private static String fileToCoSignAttachedName;
        private static String cosignedFileAttachedPath;
        private static String cosignedFileAttachedName;
        private static String crlAccess;
        private static String crlPathDirectory;
        private static bool attached;
        private static bool detached;
        /// <summary>
        /// Shared static array; testXMLEnvelopedIdTagInvalido signs with its own array, so this one
        /// keeps "idTag" whatever order the tests run in.
        /// </summary>
        private static string[] elements = new string[]{"idTag"};
        private static String uriXml;
        /// <summary>
        /// This is created in setup with the OSCP_ONLY mode string and no CRL path, and every test
        /// in the fixture shares it.
        /// </summary>
        private static RevocationVerify revocationVerify;


        [SetUp]
        public void setup()
        { 
            // This path is relative to the runner's working directory: three levels up, then
            // SignDotNet/test/resources. The certificate, input and output folders all hang off
            // it.
            DirectoryInfo di = new DirectoryInfo("../../../");
            String resources= di.FullName + "/SignDotNet/test/resources";
            pkcs12Path = resources + "/Certificados/certificadoUsuario.p12";
            pkcs12PasswordString = "<PKCS12_PASSWORD>";
            pkcs12Path2 = resources + "/Certificados/NUEVO_USUARIO2.p12";
            pkcs12Password2 = "<PKCS12_PASSWORD_2>";
            pkcs12PathRevocado = resources + "/Certificados/revocado.p12";
            pkcs12PasswordRevocado = "<PKCS12_PASSWORD_REVOCADO>";
            pkcs12PathVencido = resources + "/Certificados/vencido.p12";
            pkcs12PasswordVencido = "<PKCS12_PASSWORD_VENCIDO>";
            fileToSignPath = resources + "/In/";
            fileToSignName = "Archivo.xml";
            signedFilePath = resources + "/Out/";
            signedFileAttachedName = "documento.txt.p7z";
            signedFileEnvelopedName = "documento.txt.p7m";
            signedFileEnvelopedXmlName = "signedEnveloped.txt.xml";
            fileToCoSignAttachedPath = resources + "/Out/";
            fileToCoSignAttachedName = "documento.txtCosign.p7z";
            cosignedFileAttachedPath = resources + "/Out/";
            cosignedFileAttachedName = "documento.txt.p7z";
            // This is rebuilt before each test, so the DateTime.Now given to it is that test's
            // start time.
            revocationVerify = new RevocationVerify("OSCP_ONLY", DateTime.Now, null, null);
            signedFilePath = resources + "/Out/";
            crlPathDirectory = resources + "/CRL";
            attached = true;
            detached = false;
            uriXml = "file:///C:/Users/usuario/Documents/Visual Studio 2010/Projects/SignDotNet/TestProjectDotNet/resources/In/Archivo.xml";
        }


        [Test]
        public void testXMLEnveloped()
        {
            try {
                // The id-tag test below uses the same PKCS#12 file and password, so only the
                // element list differs between the two tests.
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath,fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                // XMLEnveloped selects the enveloped XML signer; the list holds one parameter set,
                // and only response 0 is examined.
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloped, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                // A failed first response becomes a forced failure whose message joins the first
                // message's text and code. On success the result is written to
                // Out/signedEnveloped.txt.xml, which the two other success tests also overwrite.
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopedXmlName, responseSigner[0].getResultado());
            } catch (Exception e) {
                // Assertion failures from the branch above are exceptions as well, so they arrive
                // here and are reported again by message.
                Assert.Fail(e.Message);
            }           
        }

        [Test]
        public void testXMLEnvelopedIdTagInvalido()
        {
            try
            {
                // A local array, not the shared static one, so later tests still sign "idTag".
                string[] elements = new string[]{"#invalido"};
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                // Apart from the element list, the inputs match testXMLEnveloped, so a failure
                // here points at the id lookup rather than the certificate.
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloped, signParams);
                // The test passes only when the first response reports failure and its first
                // message carries code S0105; any other code fails the check.
                List<ProcessResponseSign> responseSigner = signer.signData();
                // If signing unexpectedly succeeds this test fails.
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].getMessageResponse().First.Value.getCodigo().Equals("S0105"));
                else
                    Assert.Fail("Se firmó con un id inexistente");
            }
            catch (Exception e)
            {
                // An Assert.Fail from the success branch lands here too, so a successful signature
                // is still reported as a failure.
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public void testXMLEnvelopedClaveInvalida()
        {
            try {
                // Prefixing "invalida" makes the password longer than the real one, so it can
                // never match: for a real password P the test passes "invalida" + P.
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), "invalida" + pkcs12PasswordString);
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloped, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                // The test passes when signData returns a failed first response, or when building
                // the certificate or signing throws; the catch below handles the thrown case.
                Assert.IsFalse(responseSigner[0].isExito(), "Se firmó con la clave invalida");
            } catch (Exception e) {
                // Only a CertificateInitException whose message contains "contraseña" satisfies
                // this. An AssertionException from the IsFalse above also reaches this catch and
                // then fails with this message.
                Assert.IsTrue(e is CertificateInitException && e.Message.Contains("contraseña"), "la excepcion no es instancia de CertificateInitException");
            }
        }

        [Test]
        public void testXMLEnvelopedFromX509Certificate2()
        {
            try {
                // The loop copies the password one char at a time into a SecureString for the
                // X509Certificate2 constructor; a 10-char password gives 10 AppendChar calls.
                SecureString securePassword = new SecureString();
                for (int j = 0; j < pkcs12PasswordString.Length; j++)
                {
                    char c = pkcs12PasswordString[j];
                    securePassword.AppendChar(c);
                }
                // The X509Certificate2 is built here from the same .p12 bytes and handed to
                // CertificateFromKeyStore, so this test signs from the same file without going
                // through CertificateFromBytes.
                CertificateConfiguration certificate = new CertificateFromKeyStore(new X509Certificate2(File.ReadAllBytes(pkcs12Path), securePassword));
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloped, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopedXmlName, responseSigner[0].getResultado());
            } catch (Exception e) {
                Assert.Fail(e.Message);
            }  
        }

        [Test]
        public void testXMLEnvelopedFromKeyStoreWindows()
        {
            try
            {
                CertificateManagement selectCert = new CertificateManagement();
                // selectCertificate supplies the certificate instead of a file, so the outcome
                // depends on what that call returns on the machine running the tests.
                CertificateConfiguration certificate = new CertificateFromKeyStore(selectCert.selectCertificate());
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloped, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopedXmlName, responseSigner[0].getResultado());
            } catch (Exception e) {
                Assert.Fail(e.Message);
            }  
        }
    }
}
