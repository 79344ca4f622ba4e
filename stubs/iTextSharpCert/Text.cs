// Stand-in for the maker's fork of iText (iTextSharpCert.text): exceptions, Rectangle and Image
// with the fork's names, handing on to the served iTextSharp.LGPLv2.Core.
using System;
using LT = iTextSharp.text;

namespace iTextSharpCert.text
{
    public class DocumentException : Exception
    {
        public DocumentException(String message) : base(message) { }
    }

    public class BadElementException : DocumentException
    {
        public BadElementException(String message) : base(message) { }
    }

    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = llx; Bottom = lly; Right = urx; Top = ury;
        }

        public float Left { get; set; }
        public float Bottom { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }

        internal LT.Rectangle ToLgpl()
        {
            return new LT.Rectangle(Left, Bottom, Right, Top);
        }
    }

    public class Image
    {
        internal readonly LT.Image Lgpl;

        private Image(LT.Image image)
        {
            Lgpl = image;
        }

        public static Image GetInstance(byte[] bytes)
        {
            try
            {
                return new Image(LT.Image.GetInstance(bytes));
            }
            catch (LT.DocumentException e)
            {
                throw new BadElementException(e.Message);
            }
        }
    }
}
