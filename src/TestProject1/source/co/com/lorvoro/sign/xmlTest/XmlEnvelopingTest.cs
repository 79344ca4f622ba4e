/*
 * NUnit tests for XML enveloping signing, built like the enveloped tests but with
 * SignFactory.XMLEnveloping. Each test wraps the input XML, the shared revocation settings, a
 * certificate configuration and an element id list in XmlParameters, and signs a one-item list.
 * setup refills the static paths before every test. The certificate comes from PKCS#12 bytes, an
 * X509Certificate2 or CertificateManagement. Tests expect either a saved signed file, error code
 * S0105 for an unknown id, or a password error from CertificateInitException.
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
    public class XmlEnvelopingTest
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
        private static String signedFileEnvelopingName;
        private static String signedFileEnvelopingXmlName;
        private static String fileToCoSignAttachedPath;
        private static String fileToCoSignAttachedName;
        private static String cosignedFileAttachedPath;
        private static String cosignedFileAttachedName;
        private static String crlAccess;
        private static String crlPathDirectory;
        private static bool attached;
        private static bool detached;
        /// <summary>
        /// Static and shared across tests; testXMLEnvelopingIdTagInvalido signs with its own array
        /// and leaves this one as it is.
        /// </summary>
        private static string[] elements = new string[] { "idTag" };
        private static String uriXml;
        /// <summary>
        /// This is built in setup with the OSCP_ONLY mode string and null CRL settings, and every
        /// test passes it unchanged to XmlParameters.
        /// </summary>
        private static RevocationVerify revocationVerify;


        [SetUp]
        public void setup()
        { 
            // "../../../" is taken from the working directory of the test runner, so moving the
            // test output folder changes where the certificates and input XML are looked up.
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
            signedFileEnvelopingName = "documento.txt.p7m";
            signedFileEnvelopingXmlName = "signedEnveloping.txt.xml";
            fileToCoSignAttachedPath = resources + "/Out/";
            fileToCoSignAttachedName = "documento.txtCosign.p7z";
            cosignedFileAttachedPath = resources + "/Out/";
            cosignedFileAttachedName = "documento.txt.p7z";
            // Because [SetUp] runs before each test, the DateTime.Now passed here is refreshed for
            // every test.
            revocationVerify = new RevocationVerify("OSCP_ONLY", DateTime.Now, null, null);
            signedFilePath = resources + "/Out/";
            crlPathDirectory = resources + "/CRL";
            attached = true;
            detached = false;
            uriXml = "file:///C:/Users/usuario/Documents/Visual Studio 2010/Projects/SignDotNet/TestProjectDotNet/resources/In/Archivo.xml";
        }



        [Test]
        public void testXMLEnveloping()
        {
            try {
                // testXMLEnvelopingIdTagInvalido reads the same certificate file and password, so
                // the two tests differ only in the element list.
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath,fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                // XMLEnveloping picks the enveloping signer; the one parameter set yields the
                // response read at index 0.
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                // Failure is forced through Assert.IsTrue on a false value, with the first
                // message's text and code in the report. Success writes
                // Out/signedEnveloping.txt.xml, which the other success tests overwrite.
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopingXmlName, responseSigner[0].getResultado());
            } catch (Exception e) {
                // Failed assertions throw, so the forced failure above is caught here and reported
                // again with the same message.
                Assert.Fail(e.Message);
            }           
        }

        [Test]
        public void testXMLEnvelopingIdTagInvalido()
        {
            try
            {
                // A local array, not the shared static one, so later tests still sign "idTag".
                string[] elements = new string[] { "#invalido" };
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                // Only the element list differs from testXMLEnveloping, which isolates the
                // handling of an id absent from the input.
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                // The check below needs the first response to fail with code S0105 as its first
                // message; a failure with any other code also fails the test.
                List<ProcessResponseSign> responseSigner = signer.signData();
                // A successful signature here fails the test.
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].getMessageResponse().First.Value.getCodigo().Equals("S0105"));
                else
                    Assert.Fail("Se firmó con un id inexistente");
            }
            catch (Exception e)
            {
                // An Assert.Fail from the success branch is caught here as well, so the test still
                // fails when signing goes through.
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public void testXMLEnvelopingClaveInvalida()
        {
            try
            {
                // "invalida" + P is always longer than the stored password P, so this password
                // cannot be the right one.
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), "invalida" + pkcs12PasswordString);
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                // The test passes when a failed first response comes back without an exception; a
                // thrown exception is judged by the catch below.
                Assert.IsFalse(responseSigner[0].isExito(), "Se firmó con la clave invalida");
            }
            catch (Exception e)
            {
                // The test passes only for a CertificateInitException with "contraseña" in its
                // message. If the IsFalse above fails, its AssertionException is caught here and
                // reported with this message.
                Assert.IsTrue(e is CertificateInitException && e.Message.Contains("contraseña"), "la excepcion no es instancia de CertificateInitException");
            }
        }

        [Test]
        public void testXMLEnvelopingFromX509Certificate2()
        {
            try {
                SecureString securePassword = new SecureString();
                // The password is copied char by char into the SecureString that X509Certificate2
                // takes; an 8-char password means 8 AppendChar calls.
                for (int j = 0; j < pkcs12PasswordString.Length; j++)
                {
                    char c = pkcs12PasswordString[j];
                    securePassword.AppendChar(c);
                }
                // The certificate object is built here from the .p12 bytes and passed to
                // CertificateFromKeyStore, so the same key is reached through a different
                // configuration class.
                CertificateConfiguration certificate = new CertificateFromKeyStore(new X509Certificate2(File.ReadAllBytes(pkcs12Path), securePassword));
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopingXmlName, responseSigner[0].getResultado());
            }catch(Exception e){
                Assert.Fail(e.Message);
            }            
        }

        [Test]
        public void testXMLEnvelopingFromKeyStoreWindows()
        {
            try
            {
                CertificateManagement selectCert = new CertificateManagement();
                // The certificate comes from selectCertificate instead of a file, so whether this
                // passes depends on what that call yields on the machine running it.
                CertificateConfiguration certificate = new CertificateFromKeyStore(selectCert.selectCertificate());
                SignatureParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileEnvelopingXmlName, responseSigner[0].getResultado());
            } catch (Exception e) {
                Assert.Fail(e.Message);
            }  
        }
    }
}
