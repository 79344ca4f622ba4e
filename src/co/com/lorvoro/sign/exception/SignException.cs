/*
 * A general signing exception whose message text is looked up by code. It also has a helper that
 * returns an exception's stack trace.
 */
using System;
using co.com.lorvoro.commons.messages;

namespace co.com.lorvoro.sign.exception
{
    [Serializable]
    public class SignException : Exception
    {
        /// <summary>
        /// Never throws, because each lookup failure becomes a fallback text that ends with the
        /// code.
        /// </summary>
        public static String getMessage(String codigo)
        {
            try
            {
                return GetMessageFromResource.consultarMensajeRespuesta(codigo);
            }
            catch (NullReferenceException )
            {
                return "No se puede cargar el archivo de configuraciOn de errores (NullPointerException) : " + codigo;
            }
            catch (Exception)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (MissingResourceException) : " + codigo;
            }
        }

        /// <summary>
        /// Returns null for an exception that was never thrown. A null argument raises a
        /// NullReferenceException.
        /// </summary>
        public static string getStackTrace(Exception aThrowable)
        {
            return aThrowable.StackTrace;
        }

        public SignException(String texto) : base(texto)
        {
        }
    }
}
