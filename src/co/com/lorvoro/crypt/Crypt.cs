using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;

namespace co.com.lorvoro.crypt
{
    /// <summary>
    /// Class type <see cref="Crypt"/>
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// Metodo de cifrado de datos con un archivo de llave publica
        /// </summary>
        /// <param name="data">Datos a cifrar</param>
        /// <param name="cer">Archivo certificado tipo cer</param>
        /// <returns>Retorna el arreglo de bytes de los datos cifrados</returns>
        public byte[] crypData(byte[] data, byte[] cer)
        {
            // Builds a CMS EnvelopedData. The content is encrypted once with a fresh symmetric
            // key, and that key is wrapped for each recipient added below.
            CmsEnvelopedDataGenerator cmsEnvelopedDataGenerator = new CmsEnvelopedDataGenerator();            
            MemoryStream certificateStream = new MemoryStream(cer);

            // The bytes must be a DER-encoded X.509 certificate. Only the first ASN.1 object is
            // read, so any bytes after it are not used.
            Org.BouncyCastle.X509.X509Certificate recipientCertificate = new Org.BouncyCastle.X509.X509Certificate(X509CertificateStructure.GetInstance(new Asn1InputStream(certificateStream).ReadObject()));
            // Key-transport recipient: the content key is encrypted with the certificate's public
            // key, so only the holder of the matching private key can open the envelope.
            cmsEnvelopedDataGenerator.AddKeyTransRecipient(recipientCertificate);            
            // AES-256 in CBC mode protects the content. The generator creates the random key and
            // IV itself.
            String encryptionOid = CmsEnvelopedGenerator.Aes256Cbc;
            CmsEnvelopedData cmsEnvelopedData = cmsEnvelopedDataGenerator.Generate(new CmsProcessableByteArray(data), encryptionOid);
            // The DER encoding of the whole envelope, which Decrypt.decrypData(byte[], String,
            // byte[]) parses back.
            return cmsEnvelopedData.GetEncoded();
        }

        /// <summary>
        /// Text is encoded as UTF-8 before encryption. Decrypt decodes with UTF-8 too, so a round
        /// trip keeps non-ASCII characters.
        /// </summary>
        public String crypDataWithPublicKey(string rawText, byte[] rawBytesPublicKey)
        {
            return crypDataWithPublicKey(Encoding.UTF8.GetBytes(rawText), rawBytesPublicKey);
        }

        /// <summary>
        /// Metodo de cifrado de datos con un certificado archivo de llave publica
        /// </summary>
        /// <param name="rawBytes">Datos</param>
        /// <param name="rawBytesPublicKey">Bytes de llave publica</param>
        /// <returns>Retorna el arreglo de datos cifrados en base64</returns>
        public String crypDataWithPublicKey(byte[] rawBytes, byte[] rawBytesPublicKey)
        {
            try
            {
                // Loading through the .NET certificate class and taking GetRawCertData hands
                // crypData the DER certificate bytes it parses.
                System.Security.Cryptography.X509Certificates.X509Certificate certificadoPublicKey = new System.Security.Cryptography.X509Certificates.X509Certificate(rawBytesPublicKey);
                byte[] cif = crypData(rawBytes, certificadoPublicKey.GetRawCertData());

                // Base64 lets the envelope travel as text. decrypData(byte[], String, String)
                // expects exactly this form.
                return Convert.ToBase64String(cif);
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
    /// <summary>
    /// Key material for encrypting and decrypting, given either as file paths or as raw bytes.
    /// Validate turns paths into bytes.
    /// </summary>
    public class CypherData
    {
        private bool _isCypherData;
        private byte[] _rawBytesPublicKey;
        private byte[] _rawBytesPrivateKey;
        private String _passwordPrivateKey;
        private String _pathPublicKey;
        private String _pathPrivateKey;

        public bool isCypherData { get => _isCypherData; set => _isCypherData = value; }
        public byte[] rawBytesPublicKey { get => _rawBytesPublicKey; set => _rawBytesPublicKey = value; }
        public byte[] rawBytesPrivateKey { get => _rawBytesPrivateKey; set => _rawBytesPrivateKey = value; }
        public String passwordPrivateKey { get => _passwordPrivateKey; set => _passwordPrivateKey = value; }
        public string pathPublicKey { get => _pathPublicKey; set => _pathPublicKey = value; }
        public string pathPrivateKey { get => _pathPrivateKey; set => _pathPrivateKey = value; }

        /// <summary>
        /// Constructor de cifrado
        /// </summary>
        /// <param name="isCypherData">Booleano si se debe cifrar o no (true - false)</param>
        /// <param name="pathPublicKey">Ruta del archivo de llave publica</param>
        /// <param name="pathPrivateKey">Ruta del archivo de llave privada</param>
        /// <param name="passwordPrivateKey">Clave de la llave privada</param>
        public CypherData(bool isCypherData, String pathPublicKey, String pathPrivateKey, String passwordPrivateKey)
        {
            // Each constructor sets one public-key source and one private-key source. The other
            // fields stay null until Validate fills them.
            this.isCypherData = isCypherData;
            this.pathPublicKey = pathPublicKey;
            this.pathPrivateKey = pathPrivateKey;
            this.passwordPrivateKey = passwordPrivateKey;
        }

        /// <param name="isCypherData">Booleano si se debe cifrar o no (true - false)</param>
        /// <param name="rawBytesPublicKey">Bytes de la llave publica</param>
        /// <param name="rawBytesPrivateKey">Bytes de la llave privada</param>
        /// <param name="passwordPrivateKey">Clave de la llave privada</param>
        public CypherData(bool isCypherData, byte[] rawBytesPublicKey, byte[] rawBytesPrivateKey, String passwordPrivateKey)
        {
            this.isCypherData = isCypherData;
            this.rawBytesPublicKey = rawBytesPublicKey;
            this.rawBytesPrivateKey = rawBytesPrivateKey;
            this.passwordPrivateKey = passwordPrivateKey;
        }

        /// <summary>
        /// Construtor de cifradao
        /// </summary>
        /// <param name="isCypherData">Booleano si se debe cifrar o no (true - false)</param>
        /// <param name="rawBytesPublicKey">Bytes de la llave publica</param>
        /// <param name="pathPrivateKey">Ruta del archivo de llave privada</param>
        /// <param name="passwordPrivateKey">Clave de la llave privada</param>
        public CypherData(bool isCypherData, byte[] rawBytesPublicKey, String pathPrivateKey, String passwordPrivateKey) {
            this.isCypherData = isCypherData;
            this.rawBytesPublicKey = rawBytesPublicKey;
            this.pathPrivateKey = pathPrivateKey;
            this.passwordPrivateKey = passwordPrivateKey;
        }

        /// <summary>
        /// Contructor de cifrado
        /// </summary>
        /// <param name="isCypherData">Booleano si se debe cifrar o no (true - false)</param>
        /// <param name="pathPublicKey">Ruta del archivo de la llave publica</param>
        /// <param name="rawBytesPrivateKey">Bytes de la llave privada</param>
        /// <param name="passwordPrivateKey">Clave de la llave privada</param>
        public CypherData(bool isCypherData, String pathPublicKey, byte[] rawBytesPrivateKey, String passwordPrivateKey)
        {
            this.isCypherData = isCypherData;
            this.pathPublicKey = pathPublicKey;
            this.rawBytesPrivateKey = rawBytesPrivateKey;
            this.passwordPrivateKey = passwordPrivateKey;
        }
        /// <summary>
        /// Valida los objetos y autocompleta los campos faltantes
        /// </summary>
        public void Validate()
        {
            // A path wins over bytes: when both are set, the file contents overwrite
            // rawBytesPublicKey.
            if (!String.IsNullOrEmpty(pathPublicKey))
            {
                if (File.Exists(pathPublicKey))
                    rawBytesPublicKey = File.ReadAllBytes(pathPublicKey);
                else
                    throw new FileNotFoundException("No se encuentra el archivo " + pathPublicKey);
            }

            // Same rule for the private key: a set path replaces any bytes already given.
            if (!String.IsNullOrEmpty(pathPrivateKey))
            {
                if (File.Exists(pathPrivateKey))
                    rawBytesPrivateKey = File.ReadAllBytes(pathPrivateKey);
                else
                    throw new FileNotFoundException("No se encuentra el archivo " + pathPrivateKey);
            }

            // Runs after the file loading, so a key given only as a path passes here once its file
            // has been read.
            if (rawBytesPublicKey == null)
                throw new ArgumentNullException(nameof(rawBytesPublicKey));

            if (rawBytesPrivateKey == null)
                throw new ArgumentNullException(nameof(rawBytesPrivateKey));

            // An empty password is rejected as well as null, and both cases raise
            // ArgumentNullException.
            if(String.IsNullOrEmpty(passwordPrivateKey))
                throw new ArgumentNullException(nameof(passwordPrivateKey));
        }
    }
}
