/*
 * Tests CertificateManagement's dialog selection, lookup by subject, display and PKCS#12 loading
 * against Mono's per-user certificate stores. SetUp records every entry under Mono's user folder
 * and fills a uniquely named store, and TearDown deletes whatever is new, including what the tests
 * write themselves. For the dialog tests, a WinForms timer is started before the blocking call; it
 * ticks on the same STA message loop that the modal dialog runs, finds the form holding a ListView
 * and acts on it as a user would. Run starts external tools (openssl, certmgr) and fails the test
 * on a non-zero exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using co.com.lorvoro.commons;
using co.com.lorvoro.keystore;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pkcs7;
using NUnit.Framework;

namespace SignDotNet.Tests
{
    /// <summary>
    /// CertificateManagement over a store of its own, its dialogs driven as a user would (they need
    /// an X display: run under xvfb-run).
    /// </summary>
    [Apartment(System.Threading.ApartmentState.STA)]
    public class CertificateManagementTests
    {
        /// <summary>
        /// Mono keeps user stores, key pairs and trusted CAs under this folder, so both the
        /// snapshot and the clean-up walk it.
        /// </summary>
        private static readonly String MonoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");
        private String storeName;
        private X509Certificate2 signer;
        private HashSet<String> monoEntries;

        [SetUp]
        public void FillStore()
        {
            // If the folder does not exist yet, the snapshot is empty and every entry found at
            // TearDown counts as new.
            monoEntries = new HashSet<String>(Directory.Exists(MonoFolder) ? Directory.EnumerateFileSystemEntries(MonoFolder, "*", SearchOption.AllDirectories) : new String[0]);
            // A GUID in "N" format is 32 hex digits with no dashes, so each test gets a store no
            // earlier test has touched.
            storeName = "SignDotNetTest" + Guid.NewGuid().ToString("N");
            signer = new X509Certificate2(Env.Pki.SignerP12, Env.Pki.Password);
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(signer);
            // The expired certificate goes in as its .cer beside the .p12, public part only. Of
            // these two, the dialog test below expects exactly one to be listed.
            store.Add(new X509Certificate2(Path.ChangeExtension(Env.Pki.ExpiredP12, ".cer")));
            store.Close();
        }

        /// <summary>
        /// Removes all that the test added under Mono's user folder: stores, certificates, key pairs, trusted CAs.
        /// </summary>
        [TearDown]
        public void RemoveWhatWasAdded()
        {
            // Only entries missing from the snapshot are removed, so earlier user data survives.
            foreach (String entry in Directory.EnumerateFileSystemEntries(MonoFolder, "*", SearchOption.AllDirectories).Where(entry => !monoEntries.Contains(entry)))
            {
                // An entry may already be gone because its parent directory was deleted
                // recursively earlier in this loop, hence both Exists checks.
                if (Directory.Exists(entry))
                {
                    Directory.Delete(entry, true);
                }
                else if (File.Exists(entry))
                {
                    File.Delete(entry);
                }
            }
        }

        /// <summary>
        /// Once the dialog is open, runs the given action on it, as a user's click would.
        /// </summary>
        private static void WhenDialogOpens(Action<Form, ListView> action)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing every 100 ms while
            // the modal dialog's message loop runs.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    foreach (Control control in form.Controls)
                    {
                        // Only each open form's direct controls are searched. The timer stops
                        // before the action so that the action runs once.
                        if (control is ListView)
                        {
                            timer.Stop();
                            action(form, (ListView)control);
                            return;
                        }
                    }
                }
            };
            timer.Start();
        }

        private static String Run(String program, String arguments)
        {
            // Shell execution must be off to redirect output. The output is read to the end before
            // WaitForExit so a full pipe cannot block the child.
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                String output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The failure message names the program and its arguments.
                Assert.AreEqual(0, process.ExitCode, program + " " + arguments);
                return output;
            }
        }

        [Test]
        public void SelectCertificateFromThePersonalStoreReturnsItWithItsKeyToSignWith()
        {
            // As a Mono user would: trust the CA (PEM named by its subject hash, as cert-sync writes it),
            // import the PKCS#12 with its key (certmgr), and put the certificate in the personal store "MY".
            String trust = Path.Combine(MonoFolder, "new-certs", "Trust");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(trust);
            // openssl prints the subject hash followed by a newline, which Trim removes.
            String hash = Run("openssl", "x509 -inform DER -hash -noout -in " + Env.Pki.CaCertPath).Trim();
            // The PEM body is the DER in Base64 broken into 76-character lines, between the BEGIN
            // and END markers, in a file named hash plus ".0".
            File.WriteAllText(Path.Combine(trust, hash + ".0"), "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(File.ReadAllBytes(Env.Pki.CaCertPath), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            // certmgr imports the PKCS#12 with its private key into the My store.
            Run("certmgr", "-add -c -p " + Env.Pki.Password + " My " + Env.Pki.SignerP12);
            X509Store personal = new X509Store("MY", StoreLocation.CurrentUser);
            personal.Open(OpenFlags.ReadWrite);
            // Built from RawData alone, this certificate has no private key, so the HasPrivateKey
            // assertion below depends on the key that certmgr imported.
            personal.Add(new X509Certificate2(signer.RawData));
            personal.Close();
            WhenDialogOpens((form, list) =>
            {
                // The user picks the signer by the name the dialog shows for it.
                foreach (ListViewItem item in list.Items.Cast<ListViewItem>().Where(shown => shown.Text == signer.GetNameInfo(X509NameType.SimpleName, false)))
                {
                    item.Selected = true;
                }
                // Setting DialogResult on a modal form closes it and returns that result to the
                // caller.
                form.DialogResult = DialogResult.OK;
            });

            // The parameterless constructor reads the default personal store and blocks until the
            // dialog closes.
            X509Certificate2 chosen = new CertificateManagement().selectCertificate();

            Assert.AreEqual(signer.Thumbprint, chosen.Thumbprint);
            Assert.IsTrue(chosen.HasPrivateKey);
            // The chosen certificate must carry a usable key, so a PKCS#7 signature with it has to
            // succeed.
            PKCS7Parameters parameters = new PKCS7Parameters(Encoding.UTF8.GetBytes("hola"), Env.Crl(), new CertificateFromKeyStore(chosen), null, true);
            ProcessResponseSign response = Env.Signer(SignFactory.PKCS7, parameters).signData()[0];
            Assert.IsTrue(response.isExito(), Env.Messages(response));
        }

        [Test]
        public void SelectCertificateListsTheValidCertificatesAndRefusesOneOfAnUntrustedCa()
        {
            int listed = 0;
            WhenDialogOpens((form, list) =>
            {
                // The count is taken inside the dialog, before the first item is chosen.
                listed = list.Items.Count;
                list.Items[0].Selected = true;
                form.DialogResult = DialogResult.OK;
            });

            // In this test the signer's CA has not been made trusted, so choosing the only listed
            // item ends in the validation error.
            Exception e = Assert.Catch(() => new CertificateManagement(storeName).selectCertificate());

            Assert.AreEqual(1, listed);
            Assert.AreEqual("El certificado no se ha validado con exito.", e.Message);
        }

        [Test]
        public void CancellingTheDialogSelectsNothing()
        {
            // Cancelling is reported with the same message as an empty store, as the assertion
            // below requires.
            WhenDialogOpens((form, list) => form.DialogResult = DialogResult.Cancel);

            Exception e = Assert.Catch(() => new CertificateManagement(storeName).selectCertificate());

            Assert.AreEqual("No hay certificados en el store de windows.", e.Message);
        }

        [Test]
        public void SelectCertificateBySubjectAndDisplayIt()
        {
            CertificateManagement management = new CertificateManagement(storeName);
            // Lookup by subject opens no dialog; an unknown subject throws instead of returning
            // null.
            X509Certificate2 found = management.selectCertificate(signer.Subject);
            Assert.AreEqual(signer.Thumbprint, found.Thumbprint);
            Assert.AreEqual("No se encontró el certificado digital especificado.", Assert.Catch(() => management.selectCertificate("CN=Nadie")).Message);

            String shown = "";
            WhenDialogOpens((form, list) =>
            {
                foreach (ListViewItem item in list.Items)
                {
                    // The second column is expected to hold the subject and serial number that are
                    // asserted below.
                    shown += item.SubItems[1].Text + "\n";
                }
                // Close rather than a DialogResult, since the display dialog only needs
                // dismissing.
                form.Close();
            });
            // Blocks until the timer closes the form, so shown is complete afterwards.
            management.displayCertificate(found);
            StringAssert.Contains(signer.Subject, shown);
            StringAssert.Contains(signer.SerialNumber, shown);
        }

        [Test]
        public void LoadPkcs12FromPathAndBytes()
        {
            SecureString password = new SecureString();
            // SecureString has no constructor from a string, so the password is added one
            // character at a time.
            foreach (char c in Env.Pki.Password)
            {
                password.AppendChar(c);
            }

            // The path overload and the byte overload must load the same certificate with its key.
            Assert.IsTrue(CertificateManagement.loadPKCS12SignerCertificate(Env.Pki.SignerP12, password).HasPrivateKey);
            Assert.AreEqual(signer.Thumbprint, CertificateManagement.loadPKCS12SignerCertificate(File.ReadAllBytes(Env.Pki.SignerP12), password).Thumbprint);
            // An empty password must fail rather than return a certificate.
            Assert.Catch(() => CertificateManagement.loadPKCS12SignerCertificate(Env.Pki.SignerP12, new SecureString()));
        }
    }
}
