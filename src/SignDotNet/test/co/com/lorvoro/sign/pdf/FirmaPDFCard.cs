/*
 * Signs one PDF with each certificate in the current user's personal store whose subject name
 * matches a fixed name, and saves every signed result to disk. The PDF is read once, and the same
 * bytes are used for every matching certificate. For each match, the certificate is wrapped as a
 * CertificateFromKeyStore and combined with a CRL-only revocation check plus a reason and location
 * into PdfParameters, which go to PdfSign as a one-element list. Successful responses are written
 * under a name built from the current time, and failures print each message code and text.
 */
using co.com.lorvoro.certitoken;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.verify.certificates.revocation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    class FirmaPDFCard
    {
        /// <summary>
        /// Named Main1 rather than Main, so the runtime does not use it as an entry point.
        /// </summary>
        static void Main1(string[] args)
        {
            string crlLocation = "c:/crl";
            string pdfWhy = "Aprobación del Documento";
            string pdfWhere = "Bogotá - Colombia - Certicámara S.A.";
            string pdfResultLocation = "c:\\crl";
            string pdfLocation = "C:\\toto.pdf";
            string pdfResultName = "";

            try
            {
                Console.WriteLine("Application started");

                var signBytes = System.IO.File.ReadAllBytes(pdfLocation);
                Console.WriteLine("Pdf Read");

                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);

                X509Certificate2Collection userCardCert = store.Certificates;
                for (int i = 0; i < userCardCert.Count; i++)
                {
                    // Console.Write adds no separator or newline, so the subject names print run
                    // together on one line.
                    Console.Write(userCardCert[i].SubjectName.Name);
                }

                Thread.Sleep(2000);

                // validOnly is true, so Find keeps only certificates that pass chain validation;
                // an expired or untrusted match leaves the collection empty and nothing is signed.
                X509Certificate2Collection collectionFinder = userCardCert.Find(X509FindType.FindBySubjectName, "NOMBRE APELLIDO EJEMPLO", true);
                foreach (X509Certificate2 cert in collectionFinder)
                {
                    Console.WriteLine("Certificate Certificate found");
                    Thread.Sleep(2000);

                    CertificateConfiguration certificateConfig = new CertificateFromKeyStore(cert);

                    // The CRL path is crlLocation plus "/crl", which gives "c:/crl/crl"; the check
                    // time is the current local time and the last argument is null.
                    RevocationVerify revocationVerify = new RevocationVerify("CRL_ONLY", DateTime.Now, crlLocation + "/crl", null);
                    PdfParameters pdfParameters = new PdfParameters(signBytes, revocationVerify, certificateConfig, null);
                    pdfParameters.setInformation(pdfWhy, pdfWhere);

                    List<SignatureParameters> lParameters = new List<SignatureParameters>();
                    lParameters.Add(pdfParameters);

                    Sign signature = new PdfSign(lParameters);

                    List<ProcessResponseSign> prs = signature.signData();
                    foreach (ProcessResponseSign response in prs)
                    {
                        if (response.isExito())
                        {
                            Console.WriteLine("Youpi pdf signed");
                            Thread.Sleep(2000);

                            // The time is zero-padded, so 5 March at 09:07:03 gives "2024-3-5-090703.pdf"
                            // and no two seconds share a name.
                            pdfResultName = DateTime.Now.ToString("yyyy-M-d-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".pdf";
                            // File.WriteAllBytes does not create directories, so a missing output
                            // folder throws, and the outer catch ends the whole run.
                            File.WriteAllBytes(pdfResultLocation + "\\" + pdfResultName, response.getResultado());
                        }
                        else
                        {
                            foreach (MessageResponse mr in response.getMessageResponse())
                            {
                                Console.WriteLine(mr.getCodigo() + " " + mr.getMensaje());
                            }
                            // After a failed signature, waits for a key press before going on to
                            // the next response.
                            Console.Read();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The try wraps the whole loop, so the first exception stops processing, and any
                // remaining matching certificates are not signed.
                Console.WriteLine(e.Message);
                pdfResultName = null;
            }
        }
    }
}
