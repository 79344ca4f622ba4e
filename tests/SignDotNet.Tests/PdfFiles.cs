using System;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SignDotNet.Tests
{
    /// <summary>
    /// PDFs for the tests, made and read back with the served iTextSharp.LGPLv2.Core.
    /// </summary>
    public static class PdfFiles
    {
        public static byte[] NewPdf(int pages)
        {
            MemoryStream output = new MemoryStream();
            Document document = new Document();
            PdfWriter.GetInstance(document, output);
            document.Open();
            for (int page = 1; page <= pages; page++)
            {
                if (page > 1)
                {
                    document.NewPage();
                }
                document.Add(new Paragraph("Página " + page + " del documento de prueba"));
            }
            document.Close();
            return output.ToArray();
        }

        /// <summary>
        /// Number of signatures in the PDF, after checking that each one verifies.
        /// </summary>
        public static int VerifiedSignatures(byte[] pdf, String password = null)
        {
            PdfReader reader = password == null ? new PdfReader(pdf) : new PdfReader(pdf, Encoding.ASCII.GetBytes(password));
            AcroFields fields = reader.AcroFields;
            int count = 0;
            foreach (String name in fields.GetSignatureNames())
            {
                if (!fields.VerifySignature(name).Verify())
                {
                    throw new Exception("La firma " + name + " no verifica");
                }
                count++;
            }
            return count;
        }
    }
}
