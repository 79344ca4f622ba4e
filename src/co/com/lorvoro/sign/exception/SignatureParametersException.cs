/*
 * An exception for signature parameters, visible only inside this assembly. Its message text is
 * resolved from a code in the shared message resource.
 */
using System;
using co.com.lorvoro.commons.messages;

namespace co.com.lorvoro.sign.exception
{
    [Serializable]
    internal class SignatureParametersException : Exception
    {

        /// <summary>
        /// Any exception from the lookup is swallowed, and a fallback text naming the code is
        /// returned instead.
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

        public SignatureParametersException(String texto) : base(texto)
        {
        }
    }
}
