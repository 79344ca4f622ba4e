/*
 * Collects the PDF-specific signing options on top of SignatureParameters: the document bytes, an
 * optional password for an encrypted source, visible-signature image settings, a timestamp
 * service, output encryption, LTV data, and lists of metadata and biometric bytes. Each setter
 * turns on a flag (cypherPDF, signVisible, timestamp, encryption, ltvValidation) and stores that
 * feature's data. validate() then checks only the sections whose flag is set, after the base
 * validateData check. validate() also fills each ImageSettings.Image from its bytes as a side
 * effect. PdfParametersSignature is a plain holder created empty by the constructor, with slots
 * for the appearance, stamper, signature bytes and message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using co.com.lorvoro.kronos;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.commons;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using iTextSharpCert.text; // Rectangle | Image
using iTextSharpCert.text.pdf; // ImageSettings | PdfReader | PdfSignatureAppearance

namespace co.com.lorvoro.sign.pdf
{
    [Serializable]
    public class PdfParameters : SignatureParameters
    {
        /// <summary>
        /// Only isCypherPDF(String) sets these two fields, always together. When cypherPDF is true,
        /// validate opens the document with passwordPDF instead of opening it without a password.
        /// </summary>
        private bool cypherPDF;
        private String passwordPDF;

        /// <summary>
        /// These single-image fields are filled only by the eight-argument setImageSettings. The
        /// list overload leaves them untouched, so after that overload the SignFielName, Rectangle
        /// and SignPage getters keep their defaults or earlier values.
        /// </summary>
        private String signFielName;
        private String signReason;
        private String signLocation;
        private bool signVisible;
        private byte[] byteImage;
        private Image image;
        private Rectangle rectangle;
        private int signPage;
        private bool imageValidation;
        private String contentSignature;
        private X509Certificate signCertificate;
        /// <summary>
        /// Only the TimeStampSettings setter turns this flag on, and it does so even when the value
        /// assigned is null.
        /// </summary>
        private bool timestamp;
        private TSAProperties tsaProperties;

        /// <summary>
        /// Only setEncryption sets these fields. validate requires a non-empty userPassword while
        /// encryption is on, and checks neither permissions nor strength.
        /// </summary>
        private bool encryption;
        private int permissions;
        private String userPassword;
        private bool strength;
        private bool ltvValidation;
        /// <summary>
        /// Defaults to false. Nothing in this class reads it apart from its getter.
        /// </summary>
        private bool pdfByParts = false;
        public bool isPdfByParts()
        {
            return pdfByParts;
        }
        public void setPdfByParts(bool pdfByParts)
        {
            this.pdfByParts = pdfByParts;
        }
        /// <summary>
        /// Only setLtv sets these fields. When ltvValidation is true, validate requires
        /// ltvTsaCertificates to name an existing directory.
        /// </summary>
        private TSAProperties ltvTsaProperties;
        private RevocationVerify ltvRevocationVerify;
        private String ltvTsaCertificates;
        /// <summary>
        /// Stays null until setImageSettings or setImageSettingList runs. setImageSettingList does
        /// not set signVisible, so a list given that way is checked by validate only if signVisible
        /// was turned on elsewhere.
        /// </summary>
        private LinkedList<ImageSettings> imageSettingList;
        private PdfSignatureAppearance.RenderingMode renderingSignature;
        private PdfParametersSignature pdfParametersSignature;

        /// <summary>
        /// Both lists start empty. Their setters replace the reference, so a caller can leave
        /// either one null.
        /// </summary>
        private List<byte[]> metadata = new List<byte[]>();
        private List<byte[]> biometricData = new List<byte[]>();

        /// <summary>
        /// Hands the shared arguments to the base constructor and creates an empty
        /// PdfParametersSignature, which the signing step fills in later.
        /// </summary>
        public PdfParameters(byte[] bytesToSign, RevocationVerify revocationVerify, CertificateConfiguration certificateConf, CertiTokenConfiguration certiTokenConf)
            : base(bytesToSign, revocationVerify, certificateConf, certiTokenConf)
        {
            pdfParametersSignature = new PdfParametersSignature();
        }

        /// <summary>
        /// Same as the four-argument constructor, with certiTokenConf passed as null.
        /// </summary>
        public PdfParameters(byte[] bytesToSign, RevocationVerify revocationVerify, CertificateConfiguration certificateConf)
            : this(bytesToSign, revocationVerify, certificateConf, null)
        {
        }

        /// <summary>
        /// Acts as a setter despite its name: it marks the source PDF as encrypted and stores the
        /// password without checking it. validate rejects a null or empty password later.
        /// </summary>
        public void isCypherPDF(String passwordPDF)
        {
            cypherPDF = true;
            this.passwordPDF = passwordPDF;
        }

        public virtual void setInformation(String signReason, String signLocation)
        {
            this.signReason = signReason;
            this.signLocation = signLocation;
        }

        /// <summary>
        /// Sets up one visible signature and replaces any earlier list with a new one-element list
        /// built from these same arguments. signPage is stored as given; validate rejects values
        /// below 1.
        /// </summary>
        public virtual void setImageSettings(String signFielName, byte[] byteImage, Rectangle rectangle, int signPage, bool imageValidation, String contentSignature, X509Certificate signCertificate, PdfSignatureAppearance.RenderingMode renderingSignature)
        {
            this.signFielName = signFielName;
            this.signVisible = true;
            this.byteImage = byteImage;
            this.rectangle = rectangle;
            this.signPage = signPage;
            this.imageValidation = imageValidation;
            this.contentSignature = contentSignature;
            this.renderingSignature = renderingSignature;
            this.signCertificate = signCertificate;

            imageSettingList = new LinkedList<ImageSettings>();
            imageSettingList.AddLast(new ImageSettings(this.signFielName, this.byteImage, this.rectangle, signPage, this.imageValidation, this.contentSignature, this.signCertificate, this.renderingSignature));
        }

        /// <summary>
        /// Keeps the caller's list reference rather than a copy, so anything the caller changes in
        /// the list afterwards is seen by validate and by the signing step.
        /// </summary>
        public void setImageSettings(LinkedList<ImageSettings> imageSettingList)
        {
            this.signVisible = true;
            this.imageSettingList = imageSettingList;
        }

        /// <summary>
        /// Write-only: assigning any value, null included, turns timestamping on.
        /// </summary>
        public virtual TSAProperties TimeStampSettings
        {
            set
            {
                this.timestamp = true;
                this.tsaProperties = value;
            }
        }

        public virtual void setEncryption(int permissions, String userPassword, bool strength)
        {
            this.encryption = true;
            this.permissions = permissions;
            this.userPassword = userPassword;
            this.strength = strength;
        }

        /// <summary>
        /// Turns LTV on together with its certificate directory, timestamp service and revocation
        /// checker. None of them is checked here.
        /// </summary>
        public void setLtv(String ltvTsaCertificates, TSAProperties ltvTsaProperties, RevocationVerify ltvRevocationVerify)
        {
            this.ltvValidation = true;
            this.ltvTsaCertificates = ltvTsaCertificates;
            this.ltvTsaProperties = ltvTsaProperties;
            this.ltvRevocationVerify = ltvRevocationVerify;
        }

        /// <summary>
        /// Valida que la información requerida por las diferentes configuraciones sean las requeridas
        /// para realizar las firmas o coFirmas de documentos PDF
        /// </summary>
        /// <exception cref="SignatureParametersException"> donde se informa si encontro algún error en los parametros ingresados</exception>
        public override void validate()
        {
            // Runs the base data check first, then the LTV directory, the PDF readability, the
            // visible-signature settings and the encryption password, in that order. The first
            // failing check throws a SignatureParametersException whose text is the S0105 message
            // plus a Spanish detail.
            validateData("S0105");
            // Directory.Exists returns false for a null or empty path, so turning LTV on without a
            // directory fails here.
            if (ltvValidation && !Directory.Exists(ltvTsaCertificates))
                throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El directorio " + ltvTsaCertificates + " no existe.");

            if (cypherPDF)
            {
                if (passwordPDF == null || passwordPDF.Length == 0)
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El password con el que esta cifrado el PDF no puede estar vacio.");
                }
                // Any IOException raised while opening with this password ends up as the "not a
                // PDF" message, whether the cause was a wrong password or bytes that are not a
                // PDF.
                if (!isAGoodPdfCypher(bytesToSign, passwordPDF))
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El documento ingresado no corresponde a un archivo PDF.");
                }
            }
            else
            {
                if (!isAGoodPdf(bytesToSign))
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El documento ingresado no corresponde a un archivo PDF.");
                }
            }
            if (signVisible)
            {
                if (imageSettingList == null)
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " La configuración ImageSettings no puede ser nula.");
                }
                if (imageSettingList.Count == 0)
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " Por lo menos es necesario una configuración ImageSettings para firma visible. ");
                }
                foreach (ImageSettings imgSetting in imageSettingList)
                {

                    // A setting is rejected when its field name is null or an empty string.
                    if (imgSetting.SignFielName == null || imgSetting.SignFielName == "")
                    {
                        throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El nombre de la firma no puede estar vacio.");
                    }
                    if (imgSetting.Rectangle == null)
                    {
                        throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " El rectangulo del PDF no puede ser nulo.");
                    }
                    // A non-empty SignPages array takes precedence and every entry must be at
                    // least 1, and SignPage is then not checked. For example, SignPages {2, 0}
                    // fails on the 0, while an empty SignPages with SignPage 1 passes.
                    if (imgSetting.SignPages != null && imgSetting.SignPages.Length > 0)
                    {
                        foreach (int item in imgSetting.SignPages)
                        {
                            if (item <= 0)
                            {
                                throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " La página debe ser un número mayor o igual a uno.");
                            }
                        }


                    }
                    else
                    {
                        if (imgSetting.SignPage <= 0)
                        {
                            throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " La página debe ser un número mayor o igual a uno.");
                        }
                    }
                    // The image bytes are optional. When present they are parsed and the result is
                    // stored on the setting itself, so validate changes the ImageSettings entries.
                    // BadElementException and IOException each get their own message; any other
                    // exception passes through unchanged.
                    if (imgSetting.ByteImage != null)
                    {
                        try
                        {
                            imgSetting.Image = Image.GetInstance(imgSetting.ByteImage);
                        }
                        catch (BadElementException ex)
                        {
                            throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " Error al crear la imagen en el PDF.");
                        }
                        catch (IOException ex)
                        {
                            throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " los bytes ingresados no corresponden a una imagen.");
                        }
                    }
                }

            }
            if (encryption)
            {
                if (userPassword == null || userPassword == "")
                {
                    throw new SignatureParametersException(SignatureParametersException.getMessage("S0105") + " La clave de encripción no puede estar vacía.");
                }
            }
        }


        /// <summary>
        /// Determina si los bytes ingresados corresponden a un PDF.
        /// </summary>
        /// <param name="PDF"> El arreglo de bytes que se va a validar como PDF</param>
        /// <returns> bool donde si es true es un PDF</returns>
        public static bool isAGoodPdf(byte[] PDF)
        {
            // Returns true when PdfReader can open the bytes and the reader is closed again. Only
            // an IOException is turned into false; any other exception thrown by PdfReader leaves
            // this method.
            bool isPdf = false;
            try
            {

                PdfReader reader = new PdfReader(PDF);
                reader.Close();
                isPdf = true;
            }
            catch (IOException ioe)
            {
                return isPdf;
            }
            return isPdf;
        }

        /// <summary>
        /// Determina si los bytes ingresados corresponden a un PDF.
        /// </summary>
        /// <param name="PDF"> El arreglo de bytes que se va a validar como PDF</param>
        /// <returns>bool donde si es true es un PDF</returns>
        public static bool isAGoodPdfCypher(byte[] PDF, String password)
        {
            bool isPdf = false;
            try
            {
                // ASCIIEncoding replaces each non-ASCII character with '?' by default, so a
                // password such as "contraseña" reaches PdfReader with '?' in place of 'ñ'.
                ASCIIEncoding enc = new ASCIIEncoding();
                PdfReader reader = new PdfReader(PDF, enc.GetBytes(password));
                reader.Close();
                isPdf = true;
            }
            catch (IOException ioe)
            {
                return isPdf;
            }
            return isPdf;
        }

        /// <summary>
        /// Read-only accessors for the stored fields. The single-image ones reflect only the
        /// eight-argument setImageSettings.
        /// </summary>
        public virtual String SignFielName
        {
            get
            {
                return signFielName;
            }
        }

        public virtual String SignReason
        {
            get
            {
                return signReason;
            }
        }

        public virtual String SignLocation
        {
            get
            {
                return signLocation;
            }
        }

        public virtual bool SignVisible
        {
            get
            {
                return signVisible;
            }
        }

        public virtual byte[] ByteImage
        {
            get
            {
                return byteImage;
            }
        }

        public virtual Image Image
        {
            get
            {
                return image;
            }
        }

        public virtual Rectangle Rectangle
        {
            get
            {
                return rectangle;
            }
        }

        public virtual int SignPage
        {
            get
            {
                return signPage;
            }
        }
        public virtual bool ImageValidation
        {
            get
            {
                return imageValidation;
            }
        }

        public virtual String ContentSignature
        {
            get
            {
                return contentSignature;
            }
        }

        public X509Certificate SignCertificate
        {
            get
            {
                return signCertificate;
            }
        }

        public virtual PdfSignatureAppearance.RenderingMode RenderingSignature
        {
            get
            {
                return renderingSignature;
            }
        }

        public virtual bool Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        public virtual TSAProperties TsaProperties
        {
            get
            {
                return tsaProperties;
            }
        }

        public virtual bool Encryption
        {
            get
            {
                return encryption;
            }
        }

        public virtual int Permissions
        {
            get
            {
                return permissions;
            }
        }

        public virtual String UserPassword
        {
            get
            {
                return userPassword;
            }
        }

        public virtual bool Strength
        {
            get
            {
                return strength;
            }
        }

        public bool CypherPDF
        {
            get
            {
                return cypherPDF;
            }
        }

        public String PasswordPDF
        {
            get
            {
                return passwordPDF;
            }
        }

        public PdfParametersSignature PdfParametersSignature
        {
            get
            {
                return pdfParametersSignature;
            }
        }


        /// <summary>
        /// Java-style accessors for the LTV fields, which are set only through setLtv.
        /// </summary>
        public bool isLtvValidation()
        {
            return ltvValidation;
        }

        public String getLtvTsaCertificates()
        {
            return ltvTsaCertificates;
        }

        public TSAProperties getLtvTsaProperties()
        {
            return ltvTsaProperties;
        }

        public RevocationVerify getLtvRevocationVerify()
        {
            return ltvRevocationVerify;
        }

        /// <summary>
        /// Returns the encryption flag. The one-argument overload of the same name is the one that
        /// sets it.
        /// </summary>
        public bool isCypherPDF()
        {
            return cypherPDF;
        }


        public LinkedList<ImageSettings> getImageSettingList()
        {
            return imageSettingList;
        }

        public void setImageSettingList(LinkedList<ImageSettings> imageSettingList)
        {
            this.imageSettingList = imageSettingList;
        }

        public List<byte[]> getMetadata()
        {
            return metadata;
        }

        public void setMetadata(List<byte[]> metadata)
        {
            this.metadata = metadata;
        }

        public List<byte[]> getBiometricData()
        {
            return biometricData;
        }

        public void setBiometricData(List<byte[]> biometricData)
        {
            this.biometricData = biometricData;
        }
    }

    /// <summary>
    /// Mutable holder with no logic of its own. PdfParameters creates an empty one, and the signing
    /// code reads and writes the appearance, stamper, signature bytes and response message through
    /// its properties.
    /// </summary>
    [Serializable]
    public class PdfParametersSignature
    {
        private PdfSignatureAppearance sap;
        private byte[] signature;
        private MessageResponse message;
        private PdfStamper stp;

        public PdfSignatureAppearance Sap { get => sap; set => sap = value; }
        public byte[] Signature { get => signature; set => signature = value; }
        public MessageResponse Message { get => message; set => message = value; }
        public PdfStamper Stp { get => stp; set => stp = value; }
    }
}
