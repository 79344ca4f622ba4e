/*
 * An NUnit test that reads a PDF from disk and passes it to LtvVerify.ltv together with a
 * time-stamp authority configuration, a revocation check and an OCSP response cache, then saves
 * the document that comes back. Before each test, setup fills the static paths and the time-stamp
 * address; the policy OID and hash algorithm are fixed initializers. The single response is
 * checked the same way as in the signing tests: success writes AddingLTV.pdf and requires
 * non-empty bytes, while failure fails the test with the first message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.verify.certificates.revocation;
using iTextSharpCert.text.pdf.security;
using NUnit.Framework;

namespace co.com.lorvoro.sign.pdf
{
    [TestFixture]
    public class PDFAddLTV
    {
        static string TSp12Certificate;
        static string TScertificatePassword;
        static string pdf2SignPath;
        static string tsa;
        static string tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
        static string hashAlgorithm = "SHA-256";
        static string pdfSignedPath ;
        static string pathResources;


        [SetUp]
        public static void setup()
        {
            DirectoryInfo directory = new DirectoryInfo("../../../");
            pathResources = directory.FullName + "/SignDotNet/test/resources";
            pdfSignedPath = pathResources + "/Out/";
            pdf2SignPath = pathResources + "/dataIn/firmadoClientesShaJ1.pdf";
            tsa = "http://203.0.113.10:9235";
        TSp12Certificate = pathResources + "/certificates/pruebas.p12";
            TScertificatePassword = "<tsa-p12-password>";
        }

        [Test]
        public void AddLTV()
        {

            
            try
            {
                


                RevocationVerify verify = new RevocationVerify("OCSP_CRL",
                        DateTime.Now, "c:/crl/crl");



                // The time-stamp authority is reached with client-certificate authentication,
                // built from a .p12 file and its password.
                TSAAuthentication authentication = new TSACertAuthentication(File.ReadAllBytes(TSp12Certificate), TScertificatePassword);


                TSAProperties timeStamp = new TSAProperties(tsa, tsaPolicyOID, hashAlgorithm, authentication);
                
                string TSAsPath = pathResources + "\\TSAs\\";

                List<ProcessResponseSign> response = new List<ProcessResponseSign>();
                // The cache is passed by ref, so ltv may replace the instance as well as fill it;
                // it starts new here and is not read afterwards.
                ResponseOcspCache cache = new ResponseOcspCache();

                string documentNameToSign = "";

                // ltv returns one ProcessResponseSign, which is added to a list so the same loop
                // as the signing tests can check it; the last argument is null.
                response.Add(LtvVerify.ltv(documentNameToSign, File.ReadAllBytes(pdf2SignPath),
                     TSAsPath, timeStamp, verify, ref cache, null));
                
                foreach (ProcessResponseSign sign in response)
                {
                    if (sign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "AddingLTV.pdf", sign.getResultado());
                        Assert.True(sign.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {
                            
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {

                // Assertion failures from the loop above also land here and fail again with the
                // same message.
                Assert.Fail(e.Message);
            }
        }
    }
}
