using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using co.com.lorvoro.keystore;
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
        private String storeName;
        private X509Certificate2 signer;

        [SetUp]
        public void FillStore()
        {
            storeName = "SignDotNetTest" + Guid.NewGuid().ToString("N");
            signer = new X509Certificate2(Env.Pki.SignerP12, Env.Pki.Password);
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(signer);
            store.Add(new X509Certificate2(Path.ChangeExtension(Env.Pki.ExpiredP12, ".cer")));
            store.Close();
        }

        [TearDown]
        public void RemoveStore()
        {
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 certificate in new X509Certificate2Collection(store.Certificates))
            {
                store.Remove(certificate);
            }
            store.Close();
        }

        /// <summary>
        /// Once the dialog is open, runs the given action on it, as a user's click would.
        /// </summary>
        private static void WhenDialogOpens(Action<Form, ListView> action)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    foreach (Control control in form.Controls)
                    {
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

        [Test]
        public void SelectCertificateListsTheValidCertificatesAndReturnsTheChosenOne()
        {
            int listed = 0;
            WhenDialogOpens((form, list) =>
            {
                listed = list.Items.Count;
                list.Items[0].Selected = true;
                form.DialogResult = DialogResult.OK;
            });

            Exception e = Assert.Catch(() => new CertificateManagement(storeName).selectCertificate());

            Assert.AreEqual(1, listed);
            // Mono finds no revocation status for the test PKI, so the chosen certificate stops at Verify.
            Assert.AreEqual("El certificado no se ha validado con exito.", e.Message);
        }

        [Test]
        public void CancellingTheDialogSelectsNothing()
        {
            WhenDialogOpens((form, list) => form.DialogResult = DialogResult.Cancel);

            Exception e = Assert.Catch(() => new CertificateManagement(storeName).selectCertificate());

            Assert.AreEqual("No hay certificados en el store de windows.", e.Message);
        }

        [Test]
        public void SelectCertificateBySubjectAndDisplayIt()
        {
            CertificateManagement management = new CertificateManagement(storeName);
            X509Certificate2 found = management.selectCertificate(signer.Subject);
            Assert.AreEqual(signer.Thumbprint, found.Thumbprint);
            Assert.AreEqual("No se encontró el certificado digital especificado.", Assert.Catch(() => management.selectCertificate("CN=Nadie")).Message);

            String shown = "";
            WhenDialogOpens((form, list) =>
            {
                foreach (ListViewItem item in list.Items)
                {
                    shown += item.SubItems[1].Text + "\n";
                }
                form.Close();
            });
            management.displayCertificate(found);
            StringAssert.Contains(signer.Subject, shown);
            StringAssert.Contains(signer.SerialNumber, shown);
        }

        [Test]
        public void LoadPkcs12FromPathAndBytes()
        {
            SecureString password = new SecureString();
            foreach (char c in Env.Pki.Password)
            {
                password.AppendChar(c);
            }

            Assert.IsTrue(CertificateManagement.loadPKCS12SignerCertificate(Env.Pki.SignerP12, password).HasPrivateKey);
            Assert.AreEqual(signer.Thumbprint, CertificateManagement.loadPKCS12SignerCertificate(File.ReadAllBytes(Env.Pki.SignerP12), password).Thumbprint);
            Assert.Catch(() => CertificateManagement.loadPKCS12SignerCertificate(Env.Pki.SignerP12, new SecureString()));
        }
    }
}
