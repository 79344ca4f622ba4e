using System;
using iTextSharp.text.pdf;

namespace SignDotNet.source.co.com.lorvoro.sign.pdf
{
    /// <summary>
    /// Adds one extra signature dictionary entry whose key is Name and whose value is Xml.
    /// </summary>
    [Serializable]
    public class MySignatureEvent : PdfSignatureAppearance.ISignatureEvent
    {
        /// <summary>
        /// Variable privada que almacena el XML que se agrega al diccionario de la firma
        /// </summary>
        private string xml;

        /// <summary>
        /// Variable privada que almacena el nombre de la firma en el PDF Signature
        /// </summary>
        private string name;

        public virtual string Xml
        {
            get { return xml; }
            set { xml = value; }
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Agrega al diccionario de la firma la entrada con el nombre y el XML configurados.
        /// </summary>
        public void GetSignatureDictionary(PdfDictionary sig)
        {
            // Name and Xml must be set before signing, because this runs while the signature
            // dictionary is built. Putting an existing key replaces that entry.
            sig.Put(new PdfName(name), new PdfString(xml));
        }
    }
}
