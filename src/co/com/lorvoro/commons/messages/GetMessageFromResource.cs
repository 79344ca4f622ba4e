using System;
using System.Resources;

namespace co.com.lorvoro.commons.messages
{
    /// <summary>
    /// Looks up the text of a response code in the message catalogue embedded in the library.
    /// </summary>
    public static class GetMessageFromResource
    {
        private static readonly ResourceManager messages =
            new ResourceManager("co.com.lorvoro.commons.messages.Messages", typeof(GetMessageFromResource).Assembly);

        /// <summary>
        /// Throws MissingManifestResourceException for a code the catalogue does not hold.
        /// </summary>
        public static String consultarMensajeRespuesta(String codigo)
        {
            String mensaje = messages.GetString(codigo);
            if (mensaje == null)
            {
                throw new MissingManifestResourceException(codigo);
            }
            return mensaje;
        }
    }
}
