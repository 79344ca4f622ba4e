/*
 * Runs the example program's Main in the same process on a temporary folder holding a PDF, an XML
 * and a text file, then checks the output files and the exit codes: 0 for success, 1 for a revoked
 * signer or a wrong password.
 */
using System;
using System.IO;
using System.Text;
using NUnit.Framework;

namespace SignDotNet.Tests
{
    /// <summary>
    /// The example program signs each kind of document the way its kind asks, and refuses a revoked signer and a wrong password.
    /// </summary>
    public class ExampleTests
    {
        [Test]
        public void ExampleSignsPdfXmlAndOtherFilesAndRefusesARevokedSignerOrAWrongPassword()
        {
            // A GUID in the name keeps runs from sharing a folder.
            String folder = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "a.pdf"), PdfTests.MakePdf(1));
            File.WriteAllText(Path.Combine(folder, "b.xml"), "<factura><total>100</total></factura>");
            File.WriteAllText(Path.Combine(folder, "c.txt"), "hola");

            // PDF and XML outputs insert "-firmado" before the extension, while other files get
            // ".p7m" appended as an encapsulated CMS.
            Assert.AreEqual(0, Run(Env.Pki.SignerP12, Path.Combine(folder, "a.pdf")));
            PdfTests.Verified(File.ReadAllBytes(Path.Combine(folder, "a-firmado.pdf")), 1);
            Assert.AreEqual(0, Run(Env.Pki.SignerP12, Path.Combine(folder, "b.xml")));
            StringAssert.Contains("<Signature", File.ReadAllText(Path.Combine(folder, "b-firmado.xml")));
            Assert.AreEqual(0, Run(Env.Pki.SignerP12, Path.Combine(folder, "c.txt")));
            Assert.AreEqual("hola", Encoding.UTF8.GetString((byte[])new Org.BouncyCastle.Cms.CmsSignedData(File.ReadAllBytes(Path.Combine(folder, "c.txt.p7m"))).SignedContent.GetContent()));

            // The earlier .p7m is deleted, so the check below proves that the revoked run wrote
            // none.
            File.Delete(Path.Combine(folder, "c.txt.p7m"));
            Assert.AreEqual(1, Run(Env.Pki.Revoked.P12Path, Path.Combine(folder, "c.txt")));
            Assert.IsFalse(File.Exists(Path.Combine(folder, "c.txt.p7m")));
            Assert.AreEqual(1, Run(Env.Pki.SignerP12, Path.Combine(folder, "c.txt"), "clave-mala"));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Argument order is p12 path, password, document, CRL folder; a null password falls back
        /// to the PKI's own.
        /// </summary>
        private static int Run(String p12, String document, String password = null)
        {
            return SignExample.Program.Main(new[] { p12, password ?? Env.Pki.Password, document, Env.Pki.CrlFolder });
        }
    }
}
