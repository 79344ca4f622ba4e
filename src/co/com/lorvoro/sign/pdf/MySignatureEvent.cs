/*
 * Hooks into iText signing: when the signature dictionary is built, GetSignatureDictionary adds
 * one entry keyed by Name whose value is the Xml text.
 */
using System;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;

namespace co.com.lorvoro.sign.pdf
{
	[Serializable]
	public class MySignatureEvent : PdfSignatureAppearance.ISignatureEvent
	{
		private string xml;
		private string name;
		
		public virtual string Xml 
		{
			get { return this.xml; }
			set { this.xml = value; }
		}
		
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }
		
		public void GetSignatureDictionary(PdfDictionary sig)
        {
			// Both properties are read at call time, so values set any time before signing are
			// used.
			sig.Put(new PdfName(name), new PdfString(this.xml));
		}
	}
}
