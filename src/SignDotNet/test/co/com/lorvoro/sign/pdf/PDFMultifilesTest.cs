/*
 * An MSTest test that signs the same PDF 200 times in one PdfSign batch and writes each successful
 * result to a numbered file. The paths, certificate and time-stamp settings are static
 * initializers that run once before the class is first used. setup is an empty method that the
 * test calls itself, since it has no test attribute. Each of the 200 parameter objects gets its
 * own copy of the file bytes but shares a single certificate configuration and a single revocation
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;
using iTextSharpCert.text;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    [TestClass]
	public class PDFMultifilesTest
    {
        static DirectoryInfo directory = new DirectoryInfo("../../../");
        static string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// No separator is added before the folder name, so this path is correct only if FullName
        /// already ends in one.
        /// </summary>
        static String pathResources = directory.FullName + "SignDotNet/test/resources";
        static string p12Certificate = pathResources + "/Certificados/TITULAR PRUEBA.p12";
        static string certificatePassword = "<p12-password>";
        static string pdfSignedPath = pathResources + "/Out/";
        static string tsaURL = "http://203.0.113.10:9235";
        static string tsaURLProduction = "http://tsa.signing.example:9235";
        static String tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
        static string certificatePathStamp = pathResources + "/Certificados/TITULAR PRUEBA.p12";
        static string certificateStampPass = "<tsa-p12-password>";
        static String hashAlgorithm = "SHA-256";

        static string pdf2SignPath = pathResources + "/dataIn/ManualPdf1.pdf";



        public void  setup()
        {

        }
        [TestMethod]
        public void PDFMultifileSign()
        {
            setup();

            try
            {
                // The time-stamp authority is authenticated with a client certificate, read from
                // the same .p12 path as the signing certificate.
                TSAAuthentication authentication = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);

                TSAProperties timeStamp = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, authentication);
                
                TSAProperties timeStampProduction = new TSAProperties(tsaURLProduction, tsaPolicyOID, hashAlgorithm, authentication);
                
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);
                
                String TSAsPath = appDataFolder + "\\Lorvoro\\TSAs\\";

                RevocationVerify verification = new RevocationVerify(VerifyType.OCSP_CRL, DateTime.Now, "C:/CRL/crl");

                List<SignatureParameters> filesParametersMulti = new List<SignatureParameters>();
                
                // File.ReadAllBytes runs on every pass, so each of the 200 entries holds a
                // separate array.
                for (int i = 0; i < 200; i++)
                {
                    PdfParameters parametersMulti = new PdfParameters(File.ReadAllBytes(pdf2SignPath),
                        verification, certificateConfiguration);

                    filesParametersMulti.Add(parametersMulti);
                }
                
                PdfSign pdfSign = new PdfSign(filesParametersMulti);

                List<ProcessResponseSign> responseSign = pdfSign.signData();
                
                // k numbers the outputs by their position in the response list, giving
                // documentoFirmado0.pdf, documentoFirmado1.pdf and so on; it is incremented after
                // every response, successful or not.
                int k = 0;
                
                foreach (ProcessResponseSign sign in responseSign)
                {
                    if (sign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "documentoFirmado" + k + ".pdf", sign.getResultado());
                     Console.WriteLine("Exito");
                     
                    }
                    else
                    {
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {

                            // A file that fails to sign fails the test with its code and message.
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                            Console.WriteLine("codigo:" + message.getCodigo() + " mensaje: " + message.getMensaje());
                        }
                    }
                    k++;
                }



            }
            catch (Exception e)
            {
                // Any exception reaching here is printed and then failed with the same message,
                // including the one thrown by Assert.Fail above.
                Console.WriteLine(e.Message);
                Assert.Fail(e.Message);
            }
        }
    }
}
