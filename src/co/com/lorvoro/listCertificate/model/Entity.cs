/*
 * Successful list-service reply holding the response code, the user's nuip and the certificate
 * list, all filled by Json.NET. CertificateClient accepts it only when code is 200 and nuip is
 * non-empty.
 */
using System;
using System.Collections.Generic;

namespace co.com.lorvoro.listCertificate.model
{
    /// <summary>
    /// Class type <see cref="Entity"/>
    /// </summary>
    public class Entity : EntityResponse
    {
        private int _code;
        private String _nuip;
        private List<Certificate> _certificates;

        public int code { get => _code; set => _code = value; }

        public string nuip { get => _nuip; set => _nuip = value; }

        public List<Certificate> certificates { get => _certificates; set => _certificates = value; }
    }
}
