using System;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.interoperabilidad;
using co.com.lorvoro.commons;
using System.Collections.Generic;

namespace co.com.lorvoro.sign
{
    /// <summary>
    /// Clase abstracta que representa el concepto de una firma digital.
    /// </summary>
    [Serializable]
    public abstract class Sign
    {
        /// <summary>
        /// Public and mutable. The constructor copies the caller's items into this list, so later
        /// changes to the caller's list are not seen here.
        /// </summary>
        public List<SignatureParameters> signatureParameters = new List<SignatureParameters>();

        protected SignProcessListener SignProcessListener;

        /// <summary>
        /// Constructor de la clase abstracta, donde se reciben los parametros iniciales para realizar la firma o coFirma
        /// </summary>
        /// <param name="signatureParameters"> signaturetureParameters con los datos basicos</param>
        /// <exception cref="SignatureParametersException"> donde se informa si encontro un error en los parametros basicos</exception>
        public Sign(List<SignatureParameters> signatureParameters)
        {
            // At least one parameter set is required. A null list and an empty list raise the same
            // S0107 error.
            if (signatureParameters == null || signatureParameters.Count==0)
            {
                throw new SignatureParametersException(SignatureParametersException.getMessage("S0107"));
            }
            // The list always starts empty here, so inserting at index 0 simply copies the
            // elements in their original order.
            this.signatureParameters.InsertRange(0, signatureParameters);
        }

        /// <summary>
        /// Metodo donde se realiza la firma digital de los de los parametros ingresados.
        /// </summary>
        /// <returns> lista ProcessResponseSign donde se encuentran los datos de la firma</returns>
        /// <exception cref="SignatureException"> donde se informa cualquier error en el protocolo de firma digital</exception>
        public abstract List<ProcessResponseSign> signData();
        /// <summary>
        /// Metodo donde se realiza la firma digital de los de los parametros ingresados.
        /// </summary>
        /// <returns> lista ProcessResponseSign donde se encuentran los datos de la firma</returns>        
        /// <exception cref="SignatureException"> donde se informa cualquier error en el protocolo de firma digital</exception>
        public abstract List<ProcessResponseSign> signStream();
        /// <summary>
        /// Metodo donde se realiza la firma digital o co-firma de los de los parametros ingresados.
        /// </summary>
        /// <param name="coSign">Si la firma se realiza como una cofirma o no</param>
        /// <returns> lista ProcessResponseSign donde se encuentran los datos de la firma</returns>
        /// <exception cref="SignatureException"> donde se informa cualquier error en el protocolo de firma digital</exception>
        public abstract List<ProcessResponseSign> signStream(bool coSign);

        /// <summary>
        /// The type check and validate run together for each entry in list order. The first entry
        /// with the wrong type, or the first one that fails validation, stops the loop, and later
        /// entries are not checked.
        /// </summary>
        protected internal void validateClassAndParameters(Type expectedType)
        {
            foreach (SignatureParameters signatureParameters in this.signatureParameters)
            {
                // IsInstanceOfType also accepts subclasses of expectedType, not only the exact type.
                if (!expectedType.IsInstanceOfType(signatureParameters))
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0106"));
                }
                signatureParameters.validate();
            }
        }

        /// <summary>
        /// Metodo que implementa la interface que se llama en el antes de la autenticación del protocolo de firma
        /// </summary>
        protected void BeforeRequestAuthentication()
        {
            if (SignProcessListener != null)
            {
                SignProcessListener.OnBeforeRequestAuthentication();
            }
        }

        /// <summary>
        /// Metodo que implementa la interface que se llama cuando falla la autenticación del protocolo de firma
        /// </summary>

        protected void AuthenticationFailed()
        {
            if (SignProcessListener != null)
            {
                SignProcessListener.OnAuthenticationFailed();
            }
        }

        /// <summary>
        /// Metodo que implementa la interface que se llama cuando pasa la autenticación del protocolo de firma
        /// </summary>
        protected void AuthenticationSuccess()
        {
            if (SignProcessListener != null)
            {
                SignProcessListener.OnAuthenticationSuccess();
            }
        }

        /// <summary>
        /// Metodo que implementa la interface que se llama cuando termina el proceso de firma del documento
        /// </summary>
        /// <param name="signatureParameters"> el objetos signatureParameters con el datos de la firma</param>

        protected void SignFinished(SignatureParameters signatureParameters)
        {
            if (SignProcessListener != null)
            {
                SignProcessListener.OnSignFinished(signatureParameters);
            }
        }
        /// <summary>
        /// Metodo que implementa la interface que se llama cuando termina el proceso de firma del timestamp en el servidor kronos
        /// </summary>
        /// <param name="signatureParameters"> el objetos signatureParameters con el datos de la firma del timestamp</param>
        protected void TimestampFinished(SignatureParameters signatureParameters)
        {
            if (SignProcessListener != null)
            {
                SignProcessListener.OnTimestampFinished(signatureParameters);
            }
        }

        /// <summary>
        /// Valores finales en metada para identificar como se involucran comentarios en la firma Timestamp y se viaza la respuesta del pkcs7
        /// </summary>
        public static class CommonMetada
        {
            public static class Key
            {
                public static readonly String REF_URI = "RefURI";
                public static readonly String PKCS7 = "pkcs7";
                public static readonly String TYPE_HASH = "typeHash";
                public static readonly String TYPE_XML = "typeXML";
                public static readonly String XPATH = "xpath";
            }
            public static class Value 
            {
                public static readonly String PDF = "pdf";
                public static readonly String XML = "xml";
                public static readonly String PKCS7 = "pkcs7";
                public static readonly String ENVELOPING = "enveloping";
                public static readonly String ENVELOPED = "enveloped";
                public static readonly String DETACHED = "detached";
                public static readonly String REQUEST = "request";
            }
            
        }
      
    }
}
