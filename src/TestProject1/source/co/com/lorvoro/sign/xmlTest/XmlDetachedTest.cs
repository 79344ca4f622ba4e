/*
 * NUnit tests for XML detached signatures. Each test builds a certificate configuration and
 * combines it with a revocation checker and a file URI in XmlDetachedParameters. It then runs a
 * one-item list through the signer that SignFactory.getSigner returns for SignFactory.XMLDetached.
 * Unlike the PKCS#7 parameters, no document bytes are loaded, because the document is named only
 * by the URI in uriXml. setup refills the static fields and builds a fresh RevocationVerify before
 * each test; successful signatures are saved as Out/signedDetached.txt.xml, while the failure
 * tests check isExito, an error code or the exception type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.sign;
using NUnit.Framework;
using co.com.lorvoro.verify.certificates.revocation;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography.Pkcs;
using co.com.lorvoro.commons;
using System.Security;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.xml;
using com.lorvoro.sign.certificate;

namespace TestProject1.source.co.com.lorvoro.sign.xmlTest
{
    [TestFixture]
    public class XmlDetachedTest
    {
        /// <summary>
        /// Static and shared by all tests; setup reassigns this and the other path and password
        /// fields before each test.
        /// </summary>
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
        private static String signedFileDetachedName;
        private static String signedFileDetachedXmlName;
        private static String fileToCoSignAttachedPath;
        private static String fileToCoSignAttachedName;
        private static String cosignedFileAttachedPath;
        private static String cosignedFileAttachedName;
        private static String crlAccess;
        private static String crlPathDirectory;
        private static bool attached;
        private static bool detached;
        private static String uriXml;

        /// <summary>
        /// Rebuilt by setup before each test and passed to every XmlDetachedParameters in this
        /// fixture.
        /// </summary>
        private static RevocationVerify revocationVerify;

        /// <summary>
        /// Instance method marked [SetUp], so NUnit calls it before each test; the tests here never
        /// call it themselves.
        /// </summary>
        [SetUp]
        public void setup()
        {

            // Paths resolve from the process working directory, three levels up.
            DirectoryInfo raiz = new DirectoryInfo("../../../");

            String rutaSource = raiz.FullName;

            String pathResource = rutaSource + "/SignDotNet/test/resources";
            pkcs12Path = pathResource + "/Certificados/certificadoUsuario.p12";
            pkcs12PasswordString = "<PKCS12_PASSWORD>";

            pkcs12Path2 = pathResource + "/Certificados/NUEVO_USUARIO.p12";
            pkcs12Password2 = "<PKCS12_PASSWORD_2>";

            pkcs12PathRevocado = pathResource + "/Certificados/revocado.p12";
            pkcs12PasswordRevocado = "Password1";

            pkcs12PathVencido = pathResource + "/Certificados/vencido.p12";
            pkcs12PasswordVencido = "<PKCS12_PASSWORD_VENCIDO>";

            fileToSignPath = pathResource + "/In/";
            fileToSignName = "Archivo.xml";

            signedFilePath = pathResource + "/Out/";
            signedFileAttachedName = "documento.txt.p7z";
            signedFileDetachedName = "documento.txt.p7m";
            signedFileDetachedXmlName = "signedDetached.txt.xml";

            fileToCoSignAttachedPath = pathResource + "/Out/";
            fileToCoSignAttachedName = "documento.txtCosign.p7z";

            cosignedFileAttachedPath = pathResource + "/Out/";
            cosignedFileAttachedName = "documento.txt.p7z";

            signedFilePath = pathResource + "/Out/";

            crlPathDirectory = pathResource + "/CRL";

            // Built with the mode "OSCP_ONLY", the current time and null for both remaining
            // arguments, unlike the "CRL_ONLY" checker with a directory used by the PKCS#7 tests.
            revocationVerify = new RevocationVerify("OSCP_ONLY", DateTime.Now, null, null);

            attached = true;
            detached = false;
            // An absolute file URI to the input XML, set independently of pathResource; the
            // valid-URI tests sign whatever this URI points at.
            uriXml = @"file:///C:/Users/usuario.demo/workspace/gitRepositoryNet/SignDotNet/test/resources/In/Archivo.xml";
        }

        /// <summary>
        /// Test de firma XML de tipo Detached
        /// 
        /// Debe Retornar documento firmado
        /// </summary>
        [Test]
        public void testXMLDetached()
        {
            try
            {
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                // The document is passed by URI as the third argument, not as loaded bytes.
                SignatureParameters xml_detached = new XmlDetachedParameters(
                    revocationVerify,
                    certi,
                    uriXml);


                List<SignatureParameters> parametersList = new List<SignatureParameters>(){
                    xml_detached
                };


                // SignFactory.XMLDetached selects the XML detached signer for the same one-item
                // list shape used by the PKCS#7 tests.
                Sign signer = SignFactory.getSigner(SignFactory.XMLDetached, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                // On failure, Assert.IsTrue on the false flag ends the test with the first
                // message's text and code.
                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                {
                    // Saves the first response's result to the Out folder as
                    // signedDetached.txt.xml.
                    UtilsSign.saveSignedFile(signedFilePath + signedFileDetachedXmlName, response_list[0].getResultado());
                }


            }
            catch (Exception e)
            {
                // Assertion failures thrown inside the try are Exceptions too, so they arrive here
                // and are raised again with their own message.
                Assert.Fail(e.Message);
            }

        }

        /// <summary>
        /// Test de firma XML de tipo Detached con URi inexistente
        /// 
        /// Debe Retornar mensaje de error URI invalido
        /// </summary>
        [Test]
        public void testXMLDetachedUriInvalida()
        {
            try
            {
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                // Appending "invalida" to the URI makes it name a file that does not exist.
                SignatureParameters xml_detached = new XmlDetachedParameters(
                     revocationVerify,
                     certi,
                    uriXml + "invalida");


                List<SignatureParameters> parametersList = new List<SignatureParameters>(){
                    xml_detached
                };


                Sign signer = SignFactory.getSigner(SignFactory.XMLDetached, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                // A failure passes only with code "S0104". If signing succeeds instead, the test
                // fails.
                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].getMessageResponse().First.Value.getCodigo().Equals("S0104"));
                else
                {
                    Assert.Fail("Se firmó con una URI inexistente");
                }


            }
            catch (Exception e)
            {
                // Also catches the AssertionException from a wrong code or from the failure above,
                // raising it again with its message.
                Assert.Fail(e.Message);
            }

        }

        /// <summary>
        /// Test de firma XML de tipo Detached con clave invalida.
        /// 
        /// Debe Retornar mensaje de error que indica clave invalida
        /// </summary>
        [Test]
        public void testXMLDetachedClaveInvalida()
        {

            try
            {
                // Prefixing "invalida" makes the password wrong for this PKCS#12 file.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), "invalida" + pkcs12PasswordString);
                SignatureParameters xml_detached = new XmlDetachedParameters(
                     revocationVerify,
                     certi,
                     uriXml);

                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    xml_detached
                };

                Sign signer = SignFactory.getSigner(SignFactory.XMLDetached, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                Assert.IsFalse(response_list[0].isExito(), "Se firmó con la clave invalida");


            }
            catch (Exception e)
            {
                // The test passes here only if certificate setup threw a CertificateInitException
                // whose message contains "contraseña"; any other exception fails it.
                Assert.IsTrue(e is CertificateInitException && e.Message.Contains("contraseña"), "la excepcion no es instancia de CertificateInitException");
            }

        }

        /// <summary>
        /// Test de firma XML de tipo Detached con certificado crado desde X509Certificate2
        /// 
        /// Debe Retornar documento firmado
        /// </summary>
        [Test]
        public void testXMLDetachedFromX509Certificate2()
        {
            try
            {
                // The password is copied into a SecureString one character at a time, as the
                // X509Certificate2 constructor below takes it in that form.
                SecureString SecurePassword = new SecureString();
                for (int x = 0; x < pkcs12PasswordString.Length; x++)
                {
                    char c = pkcs12PasswordString[x];
                    SecurePassword.AppendChar(c);
                }

                // Wraps an X509Certificate2 built from the same PKCS#12 bytes, so this test
                // differs from testXMLDetached only in how the certificate is supplied.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new global::co.com.lorvoro.sign.certificate.CertificateFromKeyStore(new X509Certificate2(File.ReadAllBytes(pkcs12Path), SecurePassword));
                SignatureParameters xml_detached = new XmlDetachedParameters(
                      revocationVerify,
                      certi,
                      uriXml);


                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    xml_detached
                };


                Sign signer = SignFactory.getSigner(SignFactory.XMLDetached, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();


                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileDetachedXmlName, response_list[0].getResultado());
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Test de firma XML de tipo Detached con certificado crado desde keyStore
        /// 
        /// Debe Retornar documento firmado
        /// </summary>
        [Test]
        public void testXMLDetachedFromKeyStoreWindows()
        {
            try
            {
                // The certificate comes from CertificateManagement.selectCertificate instead of a
                // PKCS#12 file.
                global::co.com.lorvoro.keystore.CertificateManagement cm = new global::co.com.lorvoro.keystore.CertificateManagement();


                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new global::co.com.lorvoro.sign.certificate.CertificateFromKeyStore(cm.selectCertificate());

                SignatureParameters xml_detached = new XmlDetachedParameters(
                     revocationVerify,
                     certi,
                     uriXml);




                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    xml_detached
                };


                Sign signer = SignFactory.getSigner(SignFactory.XMLDetached, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();


                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileDetachedXmlName, response_list[0].getResultado());
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }
    }
}
