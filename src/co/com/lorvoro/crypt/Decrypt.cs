using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace co.com.lorvoro.crypt
{
    /// <summary>
    /// Opens envelopes produced by Crypt, using a password-protected PKCS#12 key file.
    /// </summary>
    public class Decrypt
    {
        public byte[] decrypData(byte[] privateKey, String passPrivateKey, byte[] dataCrypt)
        {
            CmsEnvelopedData envelopedData = new CmsEnvelopedData(dataCrypt);
            
            System.Collections.ICollection recipients = envelopedData.GetRecipientInfos().GetRecipients();
            System.Collections.IEnumerator e = recipients.GetEnumerator();

            // Only the first recipient is used, and it must be a key-transport recipient or the
            // cast throws.
            e.MoveNext();
            KeyTransRecipientInformation recipient = (KeyTransRecipientInformation)e.Current;            
            // Exportable is required because GetRsaKeyPair exports the private RSA parameters from
            // the provider. The key is not persisted, and the certificate is disposed once exported.
            AsymmetricCipherKeyPair kp;
            using (X509Certificate2 c_private = new X509Certificate2(privateKey, passPrivateKey, X509KeyStorageFlags.Exportable))
            {
                // Only an RSA key held by RSACryptoServiceProvider passes this cast. A certificate
                // without a private key gives null.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)c_private.PrivateKey;
                if (rsa == null)
                    throw new CryptographicException("El certificado seleccionado no tiene llave privada");

                kp = DotNetUtilities.GetRsaKeyPair(rsa);
            }
                        
            ICipherParameters key = kp.Private;            
            return recipient.GetContent(key);
        }

        /// <summary>
        /// Metodo de descifrado de datos con certificado archivo tipo pfx
        /// </summary>
        /// <param name="bytesPrivateKey">Archivo pfx</param>
        /// <param name="passwordPrivateKey">Clave del archivo pfx</param>
        /// <param name="crypted">Datos cifrados</param>
        /// <returns>Retorna los datos decifrados en una cadena de texto</returns>
        public String decrypData(byte[] bytesPrivateKey, String passwordPrivateKey, String crypted)
        {
            try
            {
                // Input is the Base64 text from crypDataWithPublicKey. Text that is not valid
                // Base64 throws FormatException.
                byte[] content = decrypData(bytesPrivateKey, passwordPrivateKey, Convert.FromBase64String(crypted));
                
                return Encoding.UTF8.GetString(content);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    
}
