/*
 * Holds the outcome of a signing operation as a ProcessResponse. The byte-array constructor stores
 * the result and marks the response successful. getBadProcessResponse builds a failed response
 * that holds a single message with the given code and the exception's trace.
 */
using System;
using System.Collections.Generic;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.commons
{
    [Serializable]
    public class ProcessResponseSign : ProcessResponse
    {

        private byte[] resultado;
        private String id;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public ProcessResponseSign()
        {
        }

        /// <summary>
        /// Only this constructor sets success; the parameterless one sets no success flag.
        /// </summary>
        public ProcessResponseSign(byte[] resultado)
        {
            this.resultado = resultado;
            this.setExito(true);
        }

        public byte[] getResultado()
        {
            return resultado;
        }

        public void setResultado(byte[] resultado)
        {
            this.resultado = resultado;
        }

        public static ProcessResponseSign getBadProcessResponse(String code, Exception exception)
        {
            return getBadProcessResponse(code, exception, false);
        }

        public static ProcessResponseSign getBadProcessResponse(String code, Exception exception,
            bool messageFromException)
        {
            LinkedList<MessageResponse> messageResponses = new LinkedList<MessageResponse>();
            ProcessResponseSign pr = new ProcessResponseSign();
            MessageResponse me = new MessageResponse();
            pr.setExito(false);
            me.setCodigo(code);
            // The two-argument overload passes false, so its text comes from the code and not from
            // the exception.
            if (messageFromException)
            {
                me.setMensaje(exception.Message);
            }
            else
            {
                me.setMensaje(SignException.getMessage(code));
            }
            // The trace is taken from the exception in both branches.
            me.setTrace(SignException.getStackTrace(exception));
            messageResponses.AddLast(me);
            pr.setMessageResponse(messageResponses);
            return pr;
        }
    }
}
