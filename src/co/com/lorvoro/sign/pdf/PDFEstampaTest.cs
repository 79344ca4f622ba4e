/*
 * Holds NUnit functional tests that add a timestamp with long-term validation data to an unsigned
 * PDF, without signing it. Each method calls setup for the resource and output paths. It then
 * builds TSAProperties from the TSA URL, policy OID, hash algorithm and user/password
 * authentication, and attaches them with the LTV settings to one PdfParameters. A PdfSign is
 * obtained from SignFactory and stampData is called on it. Successful results are written to
 * Out/EstampadoLTV.pdf. Main2 fails the test on errors, while OnlyStamp only prints them and then
 * waits for console input.
 */
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.commons;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace co.com.lorvoro.sign.pdf
{
/// <summary>
/// Clase para realizar pruebas funcionales para realizar firmas digitales sobre archivos PDF
/// </summary>
[TestFixture]
    public class PDFEstampaTest
    {
        #region Variables de Instancia
        private static String p12Certificate;
        private static String certificatePassword;
        private static String tsaUser;
        private static String tsaUserPassword;
        private static String pdf2SignPath;
        private static String pdf2SignImagePath;
        private static String pdf2StampPath;
        private static String signReason;
        private static String signLocation;
        private static String signFieldName;
        private static String tsa;
        private static string pdfSignedPath;
        private static int signPage;
        private static int lowerLeftX;
        private static int lowerLeftY;
        private static int upperRightX;
        private static int upperRightY;
        private static String pathResources;
        /// <summary>
        /// Policy OID and hash read by Main2. OnlyStamp declares locals with the same names that
        /// hide these fields.
        /// </summary>
        private static string tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
        private static string hashAlgorithm = "SHA-256";
        private static string contentSignature;
        /// <summary>
        /// Read by OnlyStamp as its TSA credentials; Main2 assigns tsaUser and tsaUserPassword
        /// directly instead.
        /// </summary>
        private static string GlobalTsaUsername = "<TSA_USER>";
        private static string GlobalTsaPassword = "<TSA_PASSWORD>";

        #endregion


        #region Pruebas

        /// <summary>
        /// Sets only the paths. Every test also calls it explicitly before building its input path
        /// from pathResources.
        /// </summary>
        [SetUp]
        public static void setup()
        {
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            pathResources = projectRoot.FullName + "/SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";
            pdfSignedPath = pathResources + "/Out/";
        }


        /// <summary>
        /// It timestamps the document through stampData with LTV
        /// data, and no signature is applied.
        /// </summary>
        [Test]
        public static void Main2()
        {
            setup();
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromKeyStore();
                // This constructor overload names the revocation mode as a string (CRL only here)
                // and takes a local path as its third argument.
                RevocationVerify revocationVerify = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");

                tsa = "http://203.0.113.10:9233";
                tsaUser = "<TSA_USER>";
                tsaUserPassword = "<TSA_PASSWORD>";
                TSAAuthentication tsaAuthentication = new TSAUserPassAuthentication(tsaUser, tsaUserPassword);

                // The same TSAProperties object serves as the document's timestamp settings and is
                // also passed to setLtv, so both stages use the same TSA, policy and hash.
                TSAProperties settingsTimeStamp = new TSAProperties(tsa, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificateConfiguration);
                pdfParameters.TimeStampSettings = settingsTimeStamp;

                string tsaCertificatesPath;
                // Folder of TSA certificates handed to setLtv, built with backslash separators and
                // a trailing separator.
                tsaCertificatesPath = pathResources + "\\TSAs\\";
                pdfParameters.setLtv(tsaCertificatesPath, settingsTimeStamp, revocationVerify);

                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();
                signatureParameters.Add(pdfParameters);
                // The factory result is cast to PdfSign so that stampData can be called on it.
                PdfSign signPDF = (PdfSign)SignFactory.getSigner(SignFactory.PDF, signatureParameters);
                List<ProcessResponseSign> processResponseSign = signPDF.stampData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {
                    if (pr.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "EstampadoLTV.pdf", pr.getResultado());
                        // The file is written before the length check, so an empty result still
                        // produces a file before the assertion fails.
                        Assert.True(pr.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            // Assert.Fail throws, so only the first message is reported. The catch
                            // then turns it into a second failure with the same text.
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

        /// <summary>
        /// Has no [Test] attribute, so NUnit does not discover it. It runs the same stamp flow as
        /// Main2, but with OCSP_CRL revocation and console output instead of assertions.
        /// </summary>
        public static void OnlyStamp()
        {
            setup();
            pdf2StampPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";
            // These locals hide the static fields of the same names within this method.
            string tsa = "http://203.0.113.10:9233";
            string TsaUsername = GlobalTsaUsername;
            string TsaPassword = GlobalTsaPassword;
            string tsaCertificatesPath = pathResources + "\\TSAs\\";
            string tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
            string hashAlgorithm = "SHA-256";
            // Read before the try block, so a missing input file throws out of the method instead
            // of being printed.
            byte[] pdfToStamp = File.ReadAllBytes(pdf2StampPath);

            try
            {
                CertificateConfiguration certificateConfiguration = new CertificateFromKeyStore();
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_CRL", DateTime.Now, "c:/crl/crl");
                TSAAuthentication tsaAuthentication = new TSAUserPassAuthentication(TsaUsername, TsaPassword);

                TSAProperties settingsTimeStamp = new TSAProperties(tsa, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                PdfParameters pdfParameters = new PdfParameters(pdfToStamp, revocationVerify, certificateConfiguration);
                pdfParameters.TimeStampSettings = settingsTimeStamp;
                pdfParameters.setLtv(tsaCertificatesPath, settingsTimeStamp, revocationVerify);

                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();
                signatureParameters.Add(pdfParameters);
                PdfSign signPDF = (PdfSign)SignFactory.getSigner(SignFactory.PDF, signatureParameters);
                List<ProcessResponseSign> processResponseSign = signPDF.stampData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {
                    if (pr.isExito())
                    {
                        Console.WriteLine("Archivo firmado Exitosamente: " + pdfSignedPath + "EstampadoLTV.pdf");
                        // Writes to the same path as Main2, so whichever runs last leaves its
                        // output there.
                        File.WriteAllBytes(pdfSignedPath + "EstampadoLTV.pdf", pr.getResultado());
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            Console.WriteLine(mesg.getCodigo() + " " + mesg.getMensaje());
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                // Only the stack trace is printed, and the method continues normally after a
                // failure.
                Console.WriteLine(exp.StackTrace);
            }

            // Blocks until a line is read from standard input.
            Console.ReadLine();
        }


        #endregion

    }
}
