using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.sign.xml;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;

namespace SignExample
{
    /// <summary>
    /// Signs a document with a PKCS#12 file, checking the signer against the CRLs of a folder: a PDF
    /// as a PDF signature, an XML as an enveloped XML signature, anything else as an attached
    /// PKCS#7. The result is written next to the document.
    /// Usage: SignExample.exe P12 PASSWORD DOCUMENT CRL_FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("uso: SignExample.exe P12 CLAVE DOCUMENTO CARPETA_CRL");
                return 2;
            }
            try
            {
                return Sign(args);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }

        private static int Sign(String[] args)
        {
            CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(args[0]), args[1]);
            byte[] document = File.ReadAllBytes(args[2]);
            RevocationVerify revocation = new RevocationVerify("CRL_ONLY", DateTime.Now, args[3]);

            String type;
            SignatureParameters parameters;
            String output;
            String path = Path.GetFullPath(args[2]);
            String name = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            if (Encoding.ASCII.GetString(document, 0, Math.Min(5, document.Length)) == "%PDF-")
            {
                type = SignFactory.PDF;
                parameters = new PdfParameters(document, revocation, certificate);
                output = name + "-firmado.pdf";
            }
            else if (XmlParameters.isAGoodXml(document))
            {
                type = SignFactory.XMLEnveloped;
                parameters = new XmlParameters(document, revocation, certificate, new[] { "" });
                output = name + "-firmado.xml";
            }
            else
            {
                type = SignFactory.PKCS7;
                parameters = new PKCS7Parameters(document, revocation, certificate, null, true);
                output = path + ".p7m";
            }

            ProcessResponseSign response = SignFactory.getSigner(type, new List<SignatureParameters> { parameters }).signData()[0];
            if (!response.isExito())
            {
                foreach (MessageResponse message in response.getMessageResponse())
                {
                    Console.Error.WriteLine(message.getCodigo() + " " + message.getMensaje());
                }
                return 1;
            }
            File.WriteAllBytes(output, response.getResultado());
            Console.WriteLine("Firmado: " + output);
            return 0;
        }
    }
}
