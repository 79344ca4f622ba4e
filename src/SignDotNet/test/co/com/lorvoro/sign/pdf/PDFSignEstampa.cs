/*
 * Exercises PDF signing through PdfSign. Each scenario first calls setup to fill the shared static
 * settings, then sets its own signing certificate, password and input path. It builds a
 * PdfParameters from the document bytes, a RevocationVerify and a certificate source, may attach
 * time-stamp settings and a visible appearance, then runs signData and checks each
 * ProcessResponseSign it returns. Successful output is written under the resources Out folder. The
 * plain, encrypted-document and co-signing scenarios require non-empty output, while the revoked
 * and expired scenarios treat a successful signature as a failure.
 */
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.kronos.authentications;
using com.lorvoro.sign.certificate;
using co.com.lorvoro.keystore;


namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    /// <summary>
    /// Scenarios keep no instance state. All settings pass through the static fields below, which
    /// each scenario reassigns before it builds its parameters.
    /// </summary>
    [TestClass]
    public class PDFSignEstampa
    {
        /// <summary>
        /// Signing PKCS#12 path, its password and the input PDF path. setup does not touch them, so
        /// every scenario sets all three after calling setup; otherwise a previous scenario's
        /// values would remain.
        /// </summary>
        private static String p12Certificate;
        private static String certificatePassword;
        private static String pdf2SignPath;
        private static String pdf2SignImagePath;
        private static String signReason;
        private static String signLocation;
        private static String signFieldName;
        private static String pdfSignedPath;
        /// <summary>
        /// Page number and corner coordinates of the visible signature box, in PDF user units from
        /// the page's lower-left corner. setup gives (280,20)-(340,60), which is a box 60 wide and
        /// 40 high on page 1.
        /// </summary>
        private static int signPage;
        private static int lowerLeftX;
        private static int lowerLeftY;
        private static int upperRightX;
        private static int upperRightY;
        /// <summary>
        /// Absolute resources folder computed by setup. Every input, image, certificate and output
        /// path is built from it by plain string concatenation with forward slashes.
        /// </summary>
        private static String pathResources;
        private static String contentSignature;

        //Datos para estampa Cronologica
        private static String tsaURL;
        /// <summary>
        /// Time-stamp settings filled by setup and bundled into TSAProperties. The hash algorithm
        /// is passed as the name string "SHA-256".
        /// </summary>
        private static String tsaPolicyOID;
        /// <summary>
        /// PKCS#12 file and password handed to TSACertAuthentication for the time-stamp service in
        /// most scenarios. FirmaNormalStore reuses its signing certificate instead, and Main3 reads
        /// p12Certificate.
        /// </summary>
        private static String certificatePathStamp;
        private static String certificateStampPass;
        private static String hashAlgorithm;
        private static String userTimestamp = "<timestamp-user>";
        private static String passTimestamp = "<timestamp-password>";

        /// <summary>
        /// Filled by setup from CertificateManagement with the store name "My". Only Main3 signs
        /// with it, through CertificateFromKeyStore. The lookup still runs on every setup call,
        /// even in scenarios that sign from a file.
        /// </summary>
        private static X509Certificate2 signerCertificate;


        /// <summary>
        /// Resets the shared settings on every call. A scenario that overrides one of them, as
        /// CoFirmaNormal does with signFieldName, must do so after calling setup, and the override
        /// does not carry into the next scenario.
        /// </summary>
        private static void setup()
        {
            signerCertificate = new CertificateManagement("My").selectCertificate();

            // Resolved against the process's current directory, three levels up. The full name
            // keeps the trailing separator, so appending "SignDotNet/test/resources" gives a
            // folder path. For example, a working directory C:\w\SignDotNet\bin\Debug yields
            // C:\w\SignDotNet/test/resources.
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            
            pathResources = projectRoot.FullName + "SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";
            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            // File.WriteAllBytes does not create directories, so Out must already exist. Otherwise
            // the write throws, and the scenario's catch block turns that into a failed assertion.
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firma realizada con componente PDF Utils";
            signPage = 1;
            lowerLeftX = 280;
            lowerLeftY = 20;
            upperRightX = 340;
            upperRightY = 60;

            //Datos para estampa cronologica
            tsaURL = "http://203.0.113.10:9235";
            // Passed to TSAProperties as a dotted-decimal string, together with the service URL
            // above.
            tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
            certificatePathStamp = pathResources + "/Certificados/EstampaPruebas.p12";
            certificateStampPass = "Password1";
            hashAlgorithm = "SHA-256";
        }

        /// <summary>
        /// Signs with the certificate chosen in setup, using combined OCSP and CRL revocation
        /// checking. It sets no time stamp and no visible appearance, and turns document
        /// verification off. The loop runs once because of numRep &lt; 1, so numRep is 1 when the
        /// responses are read. The first successful result is therefore written as
        /// FirmaNormal1.pdf, and each further success raises the suffix by one.
        /// </summary>
        static void Main3()
        {
            setup();
            p12Certificate = pathResources + "/Certificados/certifactura.p12";
            certificatePassword = "Password2";
            pdf2SignPath = pathResources + "/dataIn/certificado welnoren.pdf";
            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromKeyStore(signerCertificate);
                // Uses the VerifyType enum and the current time, without the CRL folder argument
                // that the string-based calls in the other scenarios pass.
                RevocationVerify revocationVerify = new RevocationVerify(VerifyType.OCSP_CRL, DateTime.Now);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                int numRep = 0;
                for (numRep = 0; numRep < 1; numRep++)
                {
                    PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                    TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(p12Certificate), certificatePassword);
                    pdfParameters.setInformation(signReason, signLocation);
                    pdfParameters.setVerifyDocument(false);
                    parametersList.Add(pdfParameters);
                }
                // PdfSign receives the whole parameter list at once. signData returns the
                // responses that the loop inspects; success is read from isExito and the signed
                // bytes from getResultado.
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "FirmaNormal" + numRep + ".pdf", processResponse.getResultado());
                        Console.WriteLine(pdfSignedPath + "FirmaNormal" + numRep + ".pdf");
                        numRep++;
                    }
                    else
                    {
                        // On failure, each message's code and text becomes an Assert.Fail, so the
                        // first message ends the scenario.
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.Fail(messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches the AssertFailedException thrown by the asserts above, because it
                // derives from Exception, and reports the same message again. I/O errors from
                // reading inputs or writing outputs also end up here.
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Signs with a certificate fetched by a second CertificateManagement call, checks
        /// revocation with CRLs from a local folder, and uses that same X509Certificate2 to
        /// authenticate to the time-stamp service. The visible appearance is built from setup's box
        /// and image.
        /// </summary>
        public void FirmaNormalStore()
        {
            setup();
            p12Certificate = pathResources + "/Certificados/usuario_produccion.p12";
            certificatePassword = "<certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/ManualFirPDF.pdf";
            try
            {
                X509Certificate2 certificateX509 = (new CertificateManagement("My").selectCertificate());
                CertificateConfiguration certificateConfiguration = new CertificateFromKeyStore(certificateX509);
                // The string form of the revocation mode is given together with the folder that
                // the check uses for CRL files.
                RevocationVerify revocationVerify = new RevocationVerify("CRL_ONLY", DateTime.Now, @"c:/CRL/crl"); 
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                TSAAuthentication tsaCert = new TSACertAuthentication(certificateX509);
                // Bundles the service URL, policy identifier, hash name and authentication.
                // Assigning the bundle to TimeStampSettings hands the time-stamp configuration to
                // the signer; Main3 never assigns it.
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
            
                pdfParameters.setInformation(signReason, signLocation);   
                // Passes the field name, image bytes, the (280,20)-(340,60) box, page 1, a
                // boolean, the description text, the signer's certificate and iText's DESCRIPTION
                // rendering mode. The certificate is read from certificateConfiguration, so the
                // appearance uses the same certificate that signs.
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        // The output is written before the length assertion. Main10 writes the
                        // same FirmaNormal.pdf name, so whichever runs later replaces the file.
                        File.WriteAllBytes((pdfSignedPath) + "FirmaNormal.pdf", processResponse.getResultado());
                        Assert.IsTrue(processResponse.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.Fail(messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as FirmaNormalStore, but loads the signer from PKCS#12 bytes and a
        /// password through CertificateFromBytes. The time-stamp service is authenticated with the
        /// separate stamp certificate from setup.
        /// </summary>
        public void Main10()
        {
            setup();
            p12Certificate = pathResources + "/Certificados/pruebas.p12";
            certificatePassword = "Password1";
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";
            try
            {
                // File.ReadAllBytes loads the whole PKCS#12 file. A missing file throws before any
                // signing starts, and the catch block reports it.
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(System.IO.File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify revocationVerify = new RevocationVerify("CRL_ONLY", DateTime.Now, "C:/CRL/crl");
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
                pdfParameters.setInformation(signReason, signLocation);
                // Turns document verification off through the field directly, where Main3 calls
                // setVerifyDocument; both act on the same PdfParameters.
                pdfParameters.verifyDocument = false;
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        File.WriteAllBytes((pdfSignedPath) + "FirmaNormal.pdf", processResponse.getResultado());
                        Assert.IsTrue(processResponse.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.Fail(messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.Message);
            }
        }

        /*
         * Firma normal Documento PDF Cifrado. 
         * */
        [TestMethod]
        public void FirmaNormalPdfCifrado()
        {
            // Expects success on an encrypted input PDF. It uses OCSP-only revocation checking,
            // adds a time stamp and a visible appearance, and requires non-empty output in
            // FirmaNormalPdfCifrado.pdf.
            setup();
            p12Certificate = pathResources + "/Certificados/pruebas.p12";
            certificatePassword = "Password1";
            pdf2SignPath = pathResources + "/dataIn/ArchivoPdfEncriptado.pdf";

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(System.IO.File.ReadAllBytes(p12Certificate), certificatePassword);
                // The mode string selects OCSP while still passing a folder argument, the same way
                // the CRL-based scenarios do.
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                // Supplies the password string for the encrypted input. It is set right after the
                // parameters are constructed and before the time-stamp and appearance settings.
                pdfParameters.isCypherPDF("Password1");
                TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        File.WriteAllBytes((pdfSignedPath) + "FirmaNormalPdfCifrado.pdf", processResponse.getResultado());
                        Assert.IsTrue(processResponse.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.Fail(messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.Message);
            }
        }

        /*
         * Cofirma documento PDF con firma previa. 
         * */
        [TestMethod]
        public void CoFirmaNormal()
        {
            // Adds a second signature to an input that already carries one. Apart from the field
            // name and the output file, it uses the same settings as the encrypted-document
            // scenario.
            setup();
            p12Certificate = pathResources + "/Certificados/pruebas.p12";
            certificatePassword = "Password1";
            pdf2SignPath = pathResources + "/dataIn/pdfFirmaValida.pdf";
            // Overrides setup's default field name after setup has run, so the new signature field
            // gets its own name. The next scenario's setup call restores the default.
            signFieldName = "Firma Digital Certicámara2";

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(System.IO.File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        // A non-empty result written as CoFirmaNormal.pdf is what counts as a pass
                        // here.
                        File.WriteAllBytes((pdfSignedPath) + "CoFirmaNormal.pdf", processResponse.getResultado());
                        Assert.IsTrue(processResponse.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.Fail(messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.Message);
            }
        }


        /*
         * Cofirma documento PDF con firma previa revocada. 
         * */
        [TestMethod]
        public void CofirmaRevocada()
        {
            // Expects the signer to reject the input. Any successful response fails the test,
            // while a failure response lets it pass. This scenario reads the same input file as
            // CofirmaVencida, and the two differ only in the output name.
            setup();
            p12Certificate = pathResources + "/Certificados/pruebas.p12";
            certificatePassword = "Password1";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(System.IO.File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        File.WriteAllBytes((pdfSignedPath) + "CofirmaRevocada.pdf", processResponse.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        // An IsTrue with a true condition never throws. Each message's code and
                        // text is only attached as the assertion message, so a rejection carrying
                        // any number of messages lets the test pass.
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.IsTrue(true, messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                // A rejection has to come back as an unsuccessful response. If signData throws
                // instead, this catch block fails the test even though signing was refused.
                Assert.Fail(ex.Message);
            }
        }

        /*
         * Cofirma documento PDF con firma previa vencida. 
         * */
        [TestMethod]
        public void CofirmaVencida()
        {
            // Uses the same expectation as CofirmaRevocada: a successful signature fails the test,
            // and a failure response passes with its messages only attached to the assertions.
            setup();
            p12Certificate = pathResources + "/Certificados/pruebas.p12";
            certificatePassword = "Password1";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";
            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(System.IO.File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                TSAAuthentication tsaCert = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaCert);
                pdfParameters.TimeStampSettings = tsaProperties;
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                        signPage, false, contentSignature, certificateConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.DESCRIPTION);
                List<SignatureParameters> parametersList = new List<SignatureParameters>();
                parametersList.Add(pdfParameters);
                global::co.com.lorvoro.sign.Sign pdfSign = new PdfSign(parametersList);
                List<ProcessResponseSign> responses = pdfSign.signData();
                foreach (ProcessResponseSign processResponse in responses)
                {
                    if (processResponse.isExito())
                    {
                        // The output is saved under this scenario's own name before the test fails.
                        File.WriteAllBytes((pdfSignedPath) + "CofirmaVencida.pdf", processResponse.getResultado());
                        // Failing here also throws into the catch block below, which fails the
                        // test again with the same message.
                        Assert.Fail();
                    }
                    else
                    {
                        // Mirrors the revoked case: a true condition never fails, so the message
                        // codes and texts are only carried along with the assertion.
                        foreach (MessageResponse messageResponse in processResponse.getMessageResponse())
                            Assert.IsTrue(true, messageResponse.getCodigo() + " " + messageResponse.getMensaje());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading inputs, from signData or from writing the output all
                // fail the scenario here.
                Assert.Fail(ex.Message);
            }
        }
    }
}
