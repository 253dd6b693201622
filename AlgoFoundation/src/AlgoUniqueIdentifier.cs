/*
 * Object identifiers in dotted text form. EccCurve lists named elliptic curves for key parameters,
 * and SignatureAlgo lists the signature algorithms a certificate can name.
 */
namespace AlgoFoundation
{
    public class EccCurve
    {
        /// <summary>
        /// P-192 and P-256 sit under the X9.62 arc 1.2.840.10045, while P-224, P-384, P-521 and the
        /// k1 curves sit under the SEC arc 1.3.132.0.
        /// </summary>
        public const string ECC_P_192_CURVE = "1.2.840.10045.3.1.1";
        public const string ECC_P_224_CURVE = "1.3.132.0.33";
        public const string ECC_P_256_CURVE = "1.2.840.10045.3.1.7";
        public const string ECC_P_384_CURVE = "1.3.132.0.34";
        public const string ECC_P_521_CURVE = "1.3.132.0.35";
        public const string ECC_BRAINPOOL_P160_R1_CURVE = "1.3.36.3.3.2.8.1.1.1";
        public const string ECC_BRAINPOOL_P192_R1_CURVE = "1.3.36.3.3.2.8.1.1.3";
        public const string ECC_BRAINPOOL_P224_R1_CURVE = "1.3.36.3.3.2.8.1.1.5";
        public const string ECC_BRAINPOOL_P256_R1_CURVE = "1.3.36.3.3.2.8.1.1.7";
        public const string ECC_BRAINPOOL_P320_R1_CURVE = "1.3.36.3.3.2.8.1.1.9";
        public const string ECC_BRAINPOOL_P384_R1_CURVE = "1.3.36.3.3.2.8.1.1.11";
        public const string ECC_BRAINPOOL_P512_R1_CURVE = "1.3.36.3.3.2.8.1.1.13";
        public const string ECC_SEC_P160_K1_CURVE = "1.3.132.0.9";
        public const string ECC_SEC_P192_K1_CURVE = "1.3.132.0.31";
        public const string ECC_SEC_P224_K1_CURVE = "1.3.132.0.32";
        public const string ECC_SEC_P256_K1_CURVE = "1.3.132.0.10";
    }

    public class SignatureAlgo
    {
        /// <summary>
        /// ECDSA with SHA-256, then RSA PKCS#1 v1.5 with SHA-1 and with SHA-256; these match
        /// CKM_ECDSA_SHA256, CKM_SHA1_RSA_PKCS and CKM_SHA256_RSA_PKCS in AlgoUseCaseMechanisms.
        /// </summary>
        public const string SHA256_ECDSA = "1.2.840.10045.4.3.2";
        public const string SHA1_RSA = "1.2.840.113549.1.1.5";
        public const string SHA256_RSA = "1.2.840.113549.1.1.11";
    }
}
