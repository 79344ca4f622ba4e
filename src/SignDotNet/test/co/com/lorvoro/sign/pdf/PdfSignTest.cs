/*
 * Signs a sample PDF twice in one batch and places each visible signature next to a marker text
 * found in the document. setup fills the shared static fields with paths, appearance texts and a
 * default rectangle, and Main1 calls it first because every input path is built from
 * pathResources. In each of the two passes, Main1 builds a PdfParameters, reads the PDF's pages to
 * look for the marker, and then sets the image settings from whatever rectangle and page the
 * statics hold. The two parameter sets go to one PdfSign. A failed response or any exception fails
 * the test.
 */
namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    using NUnit.Framework;
    using System.IO;
    using iTextSharpCert.text;
    using System;
    using System.Security.Cryptography.X509Certificates;
    using global::co.com.lorvoro.sign.certificate;
    using global::co.com.lorvoro.commons;
    using global::co.com.lorvoro.verify.certificates.revocation;
    using System.Collections.Generic;
    using global::co.com.lorvoro.sign;
    using iTextSharpCert.text.pdf.parser;
    using global::co.com.lorvoro.sign.pdf;

    public class PdfSignTest
    {
        /// <summary>
        /// P12 certificate for UNIT TEST
        /// </summary>
        private static string p12Certificate;

        /// <summary>
        /// p12 certificate password for unit test
        /// </summary>
        private static string certificatePassword;

        /// <summary>
        /// PDF to be signed
        /// </summary>
        private static string pdf2SignPath;

        /// <summary>
        /// Path with ScanSignature
        /// </summary>
        private static string pdf2SignImagePath;

        /// <summary>
        /// reason to sign
        /// </summary>
        private static string signReason;

        /// <summary>
        /// location sign
        /// </summary>
        private static string signLocation;

        /// <summary>
        /// signature field name
        /// </summary>
        private static string signFieldName;

        /// <summary>
        /// destiny path
        /// </summary>
        private static string pdfSignedPath;

        /// <summary>
        /// page where signature'll be placed
        /// </summary>
        private static int signPage;


        /// <summary>
        /// signature inferior left X coordinate
        /// </summary>
        private static int lowerLeftX;

        /// <summary>
        /// signature inferior left Y coordinate
        /// </summary>
        private static int lowerLeftY;

        /// <summary>
        /// signature superior right X corrdinate
        /// </summary>
        private static int upperRightX;

        /// <summary>
        /// signature superior right Y coordinate
        /// </summary>
        private static int upperRightY;

        /// <summary>
        /// path Resources by Test
        /// </summary>
        private static String pathResources;

        /// <summary>
        /// Contet to be seen in signatrue
        /// </summary>
        private static string contentSignature;

        private static string password;

        private static bool strength;

        private static int permissions;

        private static string tsaURL;

        private static string tsaPolicyOID;

        private static string certificatePathStamp;

        private static string certificateStampPass;

        private static string hashAlgorithm;


        /// <summary>
        /// Sets the resources and output folders, the reason, location, field name and appearance
        /// text, and a default rectangle on page 1. setup carries no NUnit attribute, so each test
        /// must call it itself before it builds any path.
        /// </summary>
        public static void setup()
        {
            // The relative path is resolved against the process's current directory, so the
            // resources are found only when the test runs three levels below the folder that holds
            // SignDotNet.
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            pathResources = projectRoot.FullName + "SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";

            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firma realizada con componente PDF Utils";

            // Default box: from (280, 20) to (340, 60), which is 60 wide and 40 high. Main1 uses
            // it only when no marker is found.
            signPage = 1;
            lowerLeftX = 280;
            lowerLeftY = 20;
            upperRightX = 340;
            upperRightY = 60;
            strength = true;
            password = "<test-password>";
            permissions = 0;
            tsaURL = "http://203.0.113.10:9235";
            tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
            certificatePathStamp = pathResources + "/certificates/pruebas.p12";
            certificateStampPass = "<test-password>";
            hashAlgorithm = "SHA-256";
        }

        [Test]
        public static void Main1()
        {
            setup();

            p12Certificate = pathResources + "/certificates/Migracion_sha256_ConSub.p12";
            certificatePassword = "<demo-certificate-password>";

            pdf2SignPath = pathResources + "/dataIn/prueba_sinfirmar.pdf";


            try
            {

                // PersistKeySet imports the p12 private key into a persisted key store instead of
                // an ephemeral one.
                X509Certificate2 certificate = new X509Certificate2(File.ReadAllBytes(p12Certificate), certificatePassword, X509KeyStorageFlags.PersistKeySet);

                // The same key configuration serves both passes and also supplies the certificate
                // shown in the signature appearance.
                CertificateConfiguration keyConfiguration = new CertificateFromKeyStore(certificate);

                RevocationVerify revocation = new RevocationVerify("CRL_ONLY", DateTime.Now, "C:/CRL/crl");

                List<SignatureParameters> signList = new List<SignatureParameters>();

                // Each pass builds its own parameter set from a fresh read of the same file, and
                // both sets are signed together in one batch.
                for(int i=0; i < 2; i ++)
                {
                    PdfParameters pdfParameters = new PdfParameters(
                        File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                    pdfParameters.setInformation(signReason, signLocation);

                    // The reader is used only to count the pages and find the marker. It is closed
                    // before the image settings are applied.
                    iTextSharpCert.text.pdf.PdfReader reader = new iTextSharpCert.text.pdf.PdfReader(
                            pdfParameters.getBytesToSign());
                    // The page count is the fallback page: if no page holds the marker, the
                    // signature goes on the last page.
                    signPage = reader.NumberOfPages;

                    



                    // Pages are 1-based. The search stops at the first page that holds the marker.
                    for (int p = 1; p <= signPage; p++)
                    {
                        LocTextExtractionStrategy strategy = new LocTextExtractionStrategy();
                        strategy.setUndercontentCharacterSpacing((float)0.2);
                        strategy.setUndercontentHorizontalScaling((float)0.2);


                        // The returned text is discarded. The call only feeds the page's text to
                        // the strategy so it can report locations.
                        PdfTextExtractor.GetTextFromPage(reader,p, strategy);
                        // The marker string is matched as it stands, and only the first returned
                        // rectangle is used.
                        List<iTextSharpCert.text.Rectangle> locationList = strategy.GetTextLocations("sig:uid=CC12346578");
                        if (locationList.Count != 0)
                        {
                            // The box takes the marker's left and top edges, reaches 100 below its
                            // bottom and 150 past its right edge. Example: a marker at Left 100,
                            // Bottom 500, Right 180, Top 510 gives (100, 400) to (330, 510).
                            lowerLeftX = (int)locationList[0].Left;
                            lowerLeftY = (int)locationList[0].Bottom - 100;
                            upperRightX = (int)locationList[0].Right + 150;
                            upperRightY = (int)locationList[0].Top;
                            signPage = p;
                            break;
                        }
                    }
                    reader.Close();

                    // These values are shared statics, so a pass with no match reuses the setup
                    // defaults or the box from the previous pass's match.
                    pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                              new iTextSharpCert.text.Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, iTextSharpCert.text.pdf.PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);
                    signList.Add(pdfParameters);
                }

                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach(ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        // Both successful results are written to the same file name, so the later
                        // one replaces the earlier one.
                        File.WriteAllBytes(pdfSignedPath + "documentoFirmadp.pdf", response.getResultado());
                        Console.WriteLine("Exito");
                    }
                    else
                    {
                        foreach(MessageResponse responseMessage in response.getMessageResponse())
                        {
                            // A failed signature fails the test with its code and message.
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                            Console.WriteLine("codigo:" + responseMessage.getCodigo() + " mensaje: " + responseMessage.getMensaje());
                        }
                    }
                }

                Console.Read();
            }
            catch (Exception e)
            {
                // Any exception, such as a missing file or a wrong p12 password, fails the test
                // with its message.
                Console.WriteLine(e.Message);
                Console.Read();
                Assert.Fail(e.Message);
            }

        }
    }
}
