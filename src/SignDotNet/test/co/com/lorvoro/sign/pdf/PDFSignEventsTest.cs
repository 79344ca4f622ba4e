/*
 * Runs an MSTest functional test that signs five copies of one PDF in a single batch and receives
 * progress callbacks from the signer. setup fills the shared static fields (resource paths,
 * reason, location, TSA settings) and selects the signer certificate, so it must run before any
 * path is built from pathResources. The test builds one PdfParameters per copy and passes the list
 * to PdfSign, with this instance as the listener. It then writes each successful result to the Out
 * folder and fails on the first error message. The listener methods only print to the console.
 */
using co.com.lorvoro.commons;
using co.com.lorvoro.keystore;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.interoperabilidad;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.verify.certificates.revocation;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;


namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    /// <summary>
    /// Clase para realizar pruebas funcionales para realizar firmas digitales sobre archivos PDF
    /// </summary>
    [TestClass]


    public class PDFSignEventsTest : SignProcessListener
    {
        private static String p12Certificate;
        private static String certificatePassword;
        private static String pdf2SignPath;
        private static String pdf2SignImagePath;
        private static String signReason;
        private static String signLocation;
        private static String signFieldName;
        private static String pdfSignedPath;
        private static int signPage;
        private static int lowerLeftX;
        private static int lowerLeftY;
        private static int upperRightX;
        private static int upperRightY;
        private static String pathResources;
        private static string contentSignature;
        private static string tsaURL;
        private static string tsaPolicyOID;
        private static string certificatePathStamp;
        private static string certificateStampPass;
        private static string hashAlgorithm;
        /// <summary>
        /// Filled by setup through CertificateManagement. SignEventsTest wraps it in
        /// CertificateFromKeyStore, so every document in the batch is signed with this one
        /// certificate.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2 signerCertificate;
        private static string userTimestamp = "<TSA_USER>";
        private static string passTimestamp = "<TSA_PASSWORD>";

        private static void setup()
        {
            // Passes the store name "My", the standard Windows personal certificate store, and
            // chooses the signer before any file is touched.
            signerCertificate = new CertificateManagement("My").selectCertificate();

            // The directory three levels above the working directory is treated as the project
            // root, and the resource paths below are built by concatenating onto its full name.
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            pathResources = projectRoot.FullName + "SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";
            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firma realizada con componente PDF Utils";
            signPage = 1;
            lowerLeftX = 280;
            lowerLeftY = 20;
            upperRightX = 340;
            upperRightY = 60;
            tsaURL = "http://203.0.113.10:9235";
            tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
            certificatePathStamp = pathResources + "/Certificados/EstampaPruebas.p12";
            certificateStampPass = "<STAMP_P12_PASSWORD>";
            hashAlgorithm = "SHA-256";
        }

        [TestMethod]
        public void SignEventsTest()
        {
            // Called explicitly because setup carries no MSTest initializer attribute;
            // pathResources stays null until it runs.
            setup();

            p12Certificate = pathResources + "/Certificados/certifactura.p12";
            certificatePassword = "<P12_PASSWORD>";
            pdf2SignPath = pathResources + "/dataIn/certificado welnoren.pdf";

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromKeyStore(signerCertificate);
                // One revocation checker, in OCSP_CRL mode with the current time, is shared by all
                // five parameter objects.
                RevocationVerify revocationVerify = new RevocationVerify(VerifyType.OCSP_CRL, DateTime.Now);

                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();

                // i is declared outside the loop and reused below for the output names. After five
                // passes it holds 5, so the first file written is FirmaNormal5.pdf, the next
                // FirmaNormal6.pdf, and so on.
                int i = 0;
                for (; i < 5; i++)
                {
                    // The input is read again on each pass, so each PdfParameters receives its own
                    // byte array.
                    PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                    TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(p12Certificate), certificatePassword);
                    // FileName identifies the item in the listener callbacks: 0.pdf through 4.pdf.
                    pdfParameters.FileName = i + ".pdf";
                    pdfParameters.setInformation(signReason, signLocation);
                    // Document verification is switched off for every item in this batch.
                    pdfParameters.setVerifyDocument(false);
                    signatureParameters.Add(pdfParameters);
                }

                // Passing this registers the test as the SignProcessListener, so the On... methods
                // below receive the signer's events.
                Sign signPDF = new PdfSign(signatureParameters, this);
                List<ProcessResponseSign> processResponseSign = signPDF.signData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {

                    if (pr.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "FirmaNormal" + i + ".pdf", pr.getResultado());
                        Console.WriteLine(pdfSignedPath + "FirmaNormal" + i + ".pdf");
                        i++;
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            // Assert.Fail throws, so only the first message of a failed response
                            // is reported. The catch below receives that exception and fails again
                            // with its message.
                            Assert.Fail(mesg.getCodigo() + " " + mesg.getMensaje());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Assert.Fail(exp.Message);
            }
        }

        public void OnBeforeRequestAuthentication()
        {
            Console.WriteLine("OnBeforeRequestAuthentication()");
        }

        public void OnAuthenticationSuccess()
        {
            Console.WriteLine("OnAuthenticationSuccess()");
        }

        public void OnAuthenticationFailed()
        {
            Console.WriteLine("OnAuthenticationFailed()");
        }

        /// <summary>
        /// Checks for a null argument before reading FileName, which the test set to 0.pdf through
        /// 4.pdf.
        /// </summary>
        public void OnSignFinished(SignatureParameters signatureParameters)
        {
            if (signatureParameters != null)
                Console.WriteLine(signatureParameters.FileName);
        }

        /// <summary>
        /// Prints the same FileName as OnSignFinished, for the timestamp stage.
        /// </summary>
        public void OnTimestampFinished(SignatureParameters signatureParameters)
        {
            if (signatureParameters != null)
                Console.WriteLine(signatureParameters.FileName);
        }
    }
}
