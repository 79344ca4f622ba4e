using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.utils;
using System;

namespace co.com.lorvoro.listCertificate.model
{
    /// <summary>
    /// Class type <see cref="EntityRequest"/>
    /// </summary>
    public class EntityRequest
    {
        private string _nuip;
        private string _password;

        /// <summary>
        /// Atributo que contiene el nuip del usuario que se desea obtener los certificados
        /// </summary>
        public string nuip { get => _nuip; set => _nuip = value; }

        /// <summary>
        /// Atributo que contiene la contraseña del usuario que se desea obtener los certificados
        /// </summary>
        public string password { get => _password; set => _password = value; }


        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public EntityRequest()
        {

        }
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public EntityRequest(string nuip, string password)
        {
            this.nuip = nuip;
            // The constructor stores only the hashed form. Assigning the password property
            // directly stores the value unchanged.
            this.password = setPassword(password);

        }

        /// <summary>
        /// Metodo que realiza il hash de la contraseña del usuario
        /// </summary>
        public string setPassword(string password)
        {
            // Only the empty string is rejected here.
            if ("".Equals(password))
                throw new SignatureParametersException(SignatureParametersException.getMessage("S0300"));

            byte[] hashpass = UtilsSign.sha256Hash(password);
            string passwordSha256 = UtilsSign.Base64Encode(hashpass);
            // The result is "{x-sha256}" followed by Base64 text. A 32-byte digest gives 44 Base64
            // characters, the last one "=".
            return "{x-sha256}" + passwordSha256;
        }
    }
}
