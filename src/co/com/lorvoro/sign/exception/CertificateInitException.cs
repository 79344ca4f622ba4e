/*
 * The exception thrown while building certificate configurations. Its message text comes from
 * looking up a code in the shared message resource.
 */
using System;
using co.com.lorvoro.commons.messages;

namespace co.com.lorvoro.sign.exception
{
    [Serializable]
    public class CertificateInitException : Exception
    {
        private const long serialVersionUID = 1L;
        /// <summary>
        /// Always returns a string, because every exception is caught. A NullReferenceException
        /// gives one fallback text and any other failure gives a second one, and both end with the
        /// code.
        /// </summary>
        public static String getMessage(String codigo)
        {
            try
            {
                return GetMessageFromResource.consultarMensajeRespuesta(codigo);
            }
            catch (NullReferenceException)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (NullPointerException) : " + codigo;
            }
            catch (Exception)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (MissingResourceException) : " + codigo;
            }
        }

        public CertificateInitException(String texto) : base(texto)
        {
        }
    }
}
