// Stand-in for Windows' certificate dialogs (System.Security.Cryptography.X509Certificates.X509Certificate2UI),
// which Mono does not implement: plain Windows Forms dialogs that list certificates to pick one
// and show one certificate's fields. It sits in CertificateManagement's namespace, so that class
// keeps calling X509Certificate2UI as it does.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace co.com.lorvoro.keystore
{
    internal static class X509Certificate2UI
    {
        /// <summary>
        /// Modal list of the given certificates with OK and Cancel; returns the chosen one, or an
        /// empty collection when the dialog is cancelled or nothing is chosen.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, String title, String message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            ListView list = NewList("Sujeto", "Emisor", "Válido desde", "Válido hasta");
            list.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
            foreach (X509Certificate2 certificate in certificates)
            {
                list.Items.Add(new ListViewItem(new[] { certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.GetNameInfo(X509NameType.SimpleName, true), certificate.NotBefore.ToString(), certificate.NotAfter.ToString() }) { Tag = certificate });
            }
            using (Form form = NewDialog(title, message, list, true))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                    {
                        selected.Add((X509Certificate2)item.Tag);
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Modal view of one certificate's fields.
        /// </summary>
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            ListView list = NewList("Campo", "Valor");
            String[,] fields = {
                { "Versión", "V" + certificate.Version }, { "Número de serie", certificate.SerialNumber },
                { "Sujeto", certificate.Subject }, { "Emisor", certificate.Issuer },
                { "Válido desde", certificate.NotBefore.ToString() }, { "Válido hasta", certificate.NotAfter.ToString() },
                { "Algoritmo de firma", certificate.SignatureAlgorithm.FriendlyName }, { "Huella digital", certificate.Thumbprint },
                { "Llave privada", certificate.HasPrivateKey ? "Sí" : "No" } };
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                list.Items.Add(new ListViewItem(new[] { fields[i, 0], fields[i, 1] }));
            }
            using (Form form = NewDialog("Certificado", certificate.Subject, list, false))
            {
                form.ShowDialog();
            }
        }

        private static ListView NewList(params String[] columns)
        {
            ListView list = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
            foreach (String column in columns)
            {
                list.Columns.Add(column, 160);
            }
            return list;
        }

        private static Form NewDialog(String title, String message, ListView list, bool canCancel)
        {
            Form form = new Form { Text = title, Width = 720, Height = 360, StartPosition = FormStartPosition.CenterScreen };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button ok = new Button { Text = "Aceptar", DialogResult = DialogResult.OK };
            buttons.Controls.Add(ok);
            form.AcceptButton = ok;
            if (canCancel)
            {
                Button cancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
                buttons.Controls.Add(cancel);
                form.CancelButton = cancel;
            }
            form.Controls.Add(list);
            form.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 24 });
            form.Controls.Add(buttons);
            return form;
        }
    }
}
