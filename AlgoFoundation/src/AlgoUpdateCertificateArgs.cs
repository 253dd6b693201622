/*
 * String keys that name the arguments of a certificate update. Each constant's value is the exact
 * key text callers must match, so renaming a constant is harmless but changing its string breaks
 * every lookup by that key. The Description attribute on each constant repeats its summary and can
 * be read through reflection on the field, for example to show a label beside the argument. Each
 * description also states the expected value form: raw bytes for certificates, keys and the serial
 * number, text for names, dates and object identifiers, and an integer for the certificate type.
 */
using System.ComponentModel;

namespace AlgoFoundation
{
    /// <summary>
    /// Holds only constants, so keys are used as AlgoUpdateCertificateArgs.NAME without an
    /// instance; every key string is distinct, which keeps two arguments from landing in the same
    /// slot.
    /// </summary>
    public class AlgoUpdateCertificateArgs
    {
        /// <summary>
        /// Template certificate bytes
        /// </summary>
        [Description("Template certificate bytes")]
        public const string TEMPLATE_CERTIFICATE = "TemplateCertBytes";

        /// <summary>
        /// Signing certificate bytes
        /// </summary>
        [Description("Signing certificate bytes")]
        public const string SIGNING_CERTIFICATE = "SigningCertBytes";

        /// <summary>
        /// Private key bytes
        /// </summary>
        [Description("Private key bytes")]
        public const string PRIVATE_KEY = "PrivateKeyBytes";

        /// <summary>
        /// Public key bytes
        /// </summary>
        [Description("Public key bytes")]
        public const string PUBLIC_KEY = "PublicKeyBytes";

        /// <summary>
        /// Serial number bytes
        /// </summary>
        [Description("Serial number bytes")]
        public const string SERIAL_NUMBER = "SerialNoBytes";

        /// <summary>
        /// Subject Common Name (CN) string
        /// </summary>
        [Description("Subject Common Name (CN) string")]
        public const string SUBJECT_COMMON_NAME = "SubjectCnString";

        /// <summary>
        /// Start date string
        /// </summary>
        [Description("Start date string")]
        public const string START_DATE = "StartDateString";

        /// <summary>
        /// End date string
        /// </summary>
        [Description("End date string")]
        public const string END_DATE = "EndDateString";

        /// <summary>
        /// Subject Alternative Name (SAN) string
        /// </summary>
        [Description("Subject Alternative Name (SAN) string")]
        public const string SUBJECT_ALTERNATIVE_NAME = "SubjectAltNameString";

        /// <summary>
        /// Signature OID string
        /// </summary>
        [Description("Signature OID string")]
        public const string SIGNATURE_OID = "SignatureOidString";

        /// <summary>
        /// Distinguished Name (DN) pairs string
        /// </summary>
        [Description("Distinguished Name (DN) pairs string")]
        public const string DISTINGUISHED_NAME_PAIRS = "DistinguishedNamePairsString";

        /// <summary>
        /// CertificateType (class) integer
        /// </summary>
        [Description("CertificateType (class) integer")]
        public const string CERTIFICATE_TYPE = "CertificateTypeInt";

        /// <summary>
        /// Wi-SUN Customer Sub OID string
        /// </summary>
        [Description("Wi-SUN Customer Sub OID string")]
        public const string WISUN_CUSTOMER_SUB_OID = "WiSunCustomerSubOidString";
    }
}
