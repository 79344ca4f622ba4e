/*
 * Parameterless marker exception, caught on its own when a document verifier cannot be created.
 */
using System;

namespace co.com.lorvoro.exception
{
    [Serializable]
    internal class VerifyCertificatesInitException : System.Exception
    {

        public VerifyCertificatesInitException()
        {
        }
    }
}
