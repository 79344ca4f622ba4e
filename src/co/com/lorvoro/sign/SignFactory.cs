using System;
using System.Collections.Generic;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.interoperabilidad;

namespace co.com.lorvoro.sign
{
    [Serializable]
    public class SignFactory
    {

        /// <summary>
        /// These values are type names relative to the co.com.lorvoro.sign namespace, in the form
        /// subnamespace.ClassName.
        /// </summary>
        public static String PKCS7 = "pkcs7.PKCS7Sign";
        public static String PKCS7Hash = "pkcs7.PKCS7SignHash";
        public static String XMLEnveloped = "xml.XmlEnveloped";
        public static String XADESEnveloped = "xml.XadesEnveloped";
        public static String XMLEnveloping = "xml.XmlEnveloping";
        public static String XMLDetached = "xml.XmlDetached";
        public static String PDF = "pdf.PdfSign";
        public static String PDFCertiToken = "pdf.PDFSignHashCertiToken";
        public static String PKCS7CertiToken = "pkcs7.PKCS7SignHashCertiToken";
        public static String XMLCertiToken = "xml.XMLSignCertiToken";
        public static String XMLXadesEPESFE = "xml.XmlXadesEPESFE";

        /// <summary>
        /// Method to construct the object according the type of signature to use
        /// </summary>
        /// <param name="typeSigner">Type of Signature to use, PDF, PKCS7 or XML</param>
        /// <param name="signParameters">Parameters that the service needs to generate the signature;</param>
        /// <returns>
        /// Instance of signature class
        /// </returns>
        public static Sign getSigner(string typeSigner, List<SignatureParameters> signParameters)
        {


            object instanceSigner;

            try
            {
                // Type.GetType without an assembly name finds only types in the calling assembly
                // or mscorlib; an unknown name yields null, and the next line then throws
                // NullReferenceException.
                var type = Type.GetType("co.com.lorvoro.sign." + typeSigner);
                var constructor = type.GetConstructor(new[] { typeof(List<SignatureParameters>) });
                instanceSigner = constructor.Invoke(new object[] { signParameters });

            }
            catch (Exception e)
            {
                // Constructor.Invoke wraps constructor exceptions in TargetInvocationException; a
                // parameter validation error is unwrapped so callers see the real cause.
                if (e.InnerException is SignatureParametersException)
                {
                    throw e.InnerException;
                }
                throw e;
            }

            return (Sign)instanceSigner;

        }

        /// <summary>
        /// Method to construct the object according the type of signature to use
        /// </summary>
        /// <param name="typeSigner">Type of Signature to use, PDF, PKCS7 or XML</param>
        /// <param name="signParameters">Parameters that the service needs to generate the signature;</param>
        /// <param name="SignProcessListener">Object that receives the data of the process generated.</param>
        /// <returns>
        /// Instance of signature class
        /// </returns>
        public static Sign getSigner(string typeSigner, List<SignatureParameters> signParameters, SignProcessListener SignProcessListener)
        {

            object instanceSigner;

            try
            {
                var type = Type.GetType("co.com.lorvoro.sign." + typeSigner);
                var constructor = type.GetConstructor(new[] { typeof(List<SignatureParameters>), typeof(SignProcessListener) });
                instanceSigner = constructor.Invoke(new object[] { signParameters, SignProcessListener });

            }
            catch (Exception e)
            {
                if (e.InnerException is SignatureParametersException)
                {
                    throw e.InnerException;
                }
                throw e;
            }

            return (Sign)instanceSigner;
        }

    }
}
