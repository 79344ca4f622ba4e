/*
 * Holds the outcome of an externally produced signature for one signer: either the decoded
 * signature bytes, or a message explaining why there are none.
 */
using co.com.lorvoro.commons;

namespace co.com.lorvoro.sign.pkcs7
{
    public class PKCS7ParametersSignature
    {

        private byte[] signature;
        private MessageResponse message;
        public byte[] Signature
        {
            set { signature = value; }
            get { return signature; }
        }

        public MessageResponse Message
        {
            set { message = value; }
            get { return message; }
        }
    }
}
