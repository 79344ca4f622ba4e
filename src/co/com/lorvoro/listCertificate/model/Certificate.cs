/*
 * Carries one certificate from the list-service reply as plain properties that Json.NET fills by
 * name while deserializing an Entity. All values, including the Validity dates, stay strings and
 * are neither parsed nor checked here.
 */
using System;

namespace co.com.lorvoro.listCertificate.model
{
    /// <summary>
    /// Class type <see cref="Certificate"/>
    /// </summary>
    public class Certificate
    {
        private String _cn;
        private String _o;
        private String _serialNumber;
        private String _ou;
        private String _serial;
        /// <summary>
        /// Validity resolves to the class in the enclosing listCertificate namespace.
        /// </summary>
        private Validity _validity;
        private String _issuer;


        public string cn { get => _cn; set => _cn = value; }
        public string o { get => _o; set => _o = value; }
        public string serialNumber { get => _serialNumber; set => _serialNumber = value; }
        public string ou { get => _ou; set => _ou = value; }
        public string serial { get => _serial; set => _serial = value; }
        public Validity validity { get => _validity;  set => _validity = value; }
        public string issuer { get => _issuer; set => _issuer = value; }
    }
}
