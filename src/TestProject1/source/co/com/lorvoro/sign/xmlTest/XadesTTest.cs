/*
 * Tests that load an XML file from the resources folder, sign it through SignFactory and write the
 * result to the Out folder. setup fills the static paths and the revocation settings that every
 * test reads. Main adds timestamp server settings to its parameters before asking for a XAdES
 * enveloped signer. The other test takes its certificate from CertificateManagement and asks for
 * an enveloping signer. Both tests read only the first response and save its result on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using NUnit.Framework;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.sign.xml;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.keystore;
using com.lorvoro.sign.certificate;

namespace TestProject1.source.co.com.lorvoro.sign.xmlTest
{
    [TestFixture]
    public class XadesTTest

    {
        static String pkcs12Path;
        static String pkcs12Password;
        static String alias;
        static String fileToSignPath;
        static String fileToSignName;
        static String signedFilePath;
        static String uriXml;
        static RevocationVerify revocationVerify;
        static string[] elements = new string[] { "idTag" };

        [SetUp]
        public static void setup()
        {
            // This path is resolved against the runner's working directory, so "../../../" climbs
            // three levels from wherever the tests start; the resources folder must sit below that
            // point.
            DirectoryInfo di = new DirectoryInfo("../../../");
            String resources = di.FullName + "/SignDotNet/test/resources";
            pkcs12Path = resources + "/Certificados/certificadoPJJE_Eventos2016.p12";
            pkcs12Password = "<PKCS12_PASSWORD>";
            fileToSignPath = resources + "/In/";
            fileToSignName = "ordenXML.XML";
            signedFilePath = resources + "/Out/";

            // This is rebuilt before each test, so the DateTime.Now passed in is the time that
            // test started.
            revocationVerify = new RevocationVerify("CRL_OCSP", DateTime.Now, "c:/crl/crl", null);
            
        }

        [Test]
        public static void Main()
        {
            try
            {
                // [SetUp] has already run before this test; calling setup again only reassigns the
                // same paths and builds a fresh RevocationVerify.
                setup();

                String url = "http://203.0.113.10:9233";
                String username = "<TSA_USERNAME>";
                String password = "<TSA_PASSWORD>";
                String polIdentifier = "1.3.6.1.4.1.23267.60.1";
                String polHash = "SHA-256";

                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12Password);
                XmlParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                TSAAuthentication authentication = new TSAUserPassAuthentication(username, password);
                TSAProperties properties = new TSAProperties(url, polIdentifier, polHash, authentication);
                // The timestamp settings are set on the parameter object before it goes into the
                // list and to the signer, so signData sees them.
                signParameters.TimeStampSettings = properties;

                List<SignatureParameters> signParams = new List<SignatureParameters>
                {
                    signParameters
                };
                Sign signer = SignFactory.getSigner(SignFactory.XADESEnveloped, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();

                // On failure, Assert.IsTrue on the false result always fails and carries the text
                // and code of the first message; the signed bytes are saved only on success.
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + "xmlFirmado.xml", responseSigner[0].getResultado());
            }
            catch (Exception e)
            {
                // NUnit assertion failures are exceptions too, so a failed assert above also ends
                // here and is reported again by its message.
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public void testXMLEnvelopingFromKeyStoreWindows()
        {
            try {
                CertificateManagement selectCert = new CertificateManagement();
                CertificateConfiguration certificate = new CertificateFromKeyStore(selectCert.selectCertificate());
                XmlParameters signParameters = new XmlParameters(UtilsSign.loadData2Sign(fileToSignPath, fileToSignName), revocationVerify, certificate, elements);
                List<SignatureParameters> signParams = new List<SignatureParameters>();
                signParams.Add(signParameters);
                // This uses the same XML and element list as Main but no timestamp settings; a
                // successful run writes the same xmlFirmado.xml and overwrites Main's output.
                Sign signer = SignFactory.getSigner(SignFactory.XMLEnveloping, signParams);
                List<ProcessResponseSign> responseSigner = signer.signData();
                if (!responseSigner[0].isExito())
                    Assert.IsTrue(responseSigner[0].isExito(), "Mensaje: " + responseSigner[0].getMessageResponse().First.Value.getMensaje() + " Código: " + responseSigner[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + "xmlFirmado.xml", responseSigner[0].getResultado());
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
            
        }
    }
}
