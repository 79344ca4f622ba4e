using System;
using System.Collections.Generic;
using System.IO;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;

namespace SignExample
{
    /// <summary>
    /// Signs a file as an attached PKCS#7 (.p7m), checking the signer against the CRLs of a folder.
    /// Usage: SignExample.exe FILE P12 PASSWORD CRL_FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("uso: SignExample.exe ARCHIVO P12 CLAVE CARPETA_CRL");
                return 2;
            }
            PKCS7Parameters parameters = new PKCS7Parameters(File.ReadAllBytes(args[0]),
                new RevocationVerify("CRL_ONLY", DateTime.Now, args[3]),
                new CertificateFromBytes(File.ReadAllBytes(args[1]), args[2]), null, true);
            Sign signer = SignFactory.getSigner(SignFactory.PKCS7, new List<SignatureParameters> { parameters });
            ProcessResponseSign response = signer.signData()[0];
            if (!response.isExito())
            {
                foreach (MessageResponse message in response.getMessageResponse())
                {
                    Console.Error.WriteLine(message.getCodigo() + " " + message.getMensaje());
                }
                return 1;
            }
            File.WriteAllBytes(args[0] + ".p7m", response.getResultado());
            Console.WriteLine("Firmado: " + args[0] + ".p7m");
            return 0;
        }
    }
}
