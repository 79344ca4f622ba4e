using System;

namespace co.com.lorvoro.listCertificate.model
{
    /// <summary>
    /// Class type <see cref="ErrorResponse"/>
    /// </summary>
    public class ErrorResponse : EntityResponse
    {
        #region Atributos
        /// <summary>
        /// Atributo que contiene la versión SOAP de código de error
        /// </summary>
        private String _faultCode;
        /// <summary>
        /// Atributo que contiene la descripción del error
        /// </summary>
        private String _faultString;
        /// <summary>
        /// Atributo que contiene la descripción de la entidad que generó el error
        /// </summary>
        private String _faultActor;
        /// <summary>
        /// Atributo que contiene el error en la llamada del microservicio
        /// </summary>
        private String _errorMessage;
        /// <summary>
        /// Atributo que contiene la descripción de la excepción generada
        /// </summary>
        private String _exception;
        /// <summary>
        /// Atributo que contiene el código de error almacenado en el state
        /// </summary>
        private int _statusCode;
        /// <summary>
        /// Atributo que contiene el resultado de la verificación SCVP
        /// </summary>
        private String _resultMajor;
        /// <summary>
        /// Atributo que contiene los detalles del error del SCVP
        /// </summary>
        private String _resultMinor;
        /// <summary>
        /// Atributo que contiene la descripción opcional del error del SCVP
        /// </summary>
        private String _resultMessage;
        #endregion  

        #region Propiedades
        /// <summary>
        ///  Atributo que contiene la versión SOAP de código de error
        /// </summary>
        public String faultCode { get => _faultCode; set => _faultCode = value; }
        /// <summary>
        /// Atributo que contiene la descripción del error
        /// </summary>
        public String faultString { get => _faultString; set => _faultString = value; }
        /// <summary>
        /// Atributo que contiene la descripción de la entidad que generó el error
        /// </summary>
        public String faultActor { get => _faultActor; set => _faultActor = value; }
        /// <summary>
        /// Atributo que contiene el error en la llamada del microservicio
        /// </summary>
        public String errorMessage { get => _errorMessage; set => _errorMessage = value; }
        /// <summary>
        /// Atributo que contiene la descripción de la excepción generada
        /// </summary>
        public String exception { get => _exception; set => _exception = value; }
        /// <summary>
        /// Atributo que contiene el código de error almacenado en el state
        /// </summary>
        public int statusCode { get => _statusCode; set => _statusCode = value; }
        /// <summary>
        /// Atributo que contiene el resultado de la verificación SCVP
        /// </summary>
        public String resultMajor { get => _resultMajor; set => _resultMajor = value; }
        /// <summary>
        /// Atributo que contiene los detalles del error del SCVP
        /// </summary>
        public String resultMinor { get => _resultMinor; set => _resultMinor = value; }
        /// <summary>
        /// Atributo que contiene la descripción opcional del error del SCVP
        /// </summary>
        public String resultMessage { get => _resultMessage; set => _resultMessage = value; }
        #endregion
    }
}
