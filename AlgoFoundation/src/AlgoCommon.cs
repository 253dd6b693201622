/*
 * Supplies constants and one small helper for a crypto plug-in, and none of its types share state.
 * AlgoPerformance fills a driver timing interface with a default per operation that configuration
 * may overwrite. AlgoUpdateCertificateArgs and UpdateCertificateType give the string keys and
 * integer codes a caller uses to pass certificate-issuing inputs. AlgoUseCaseMechanisms lists
 * mechanism names and turns a CKM enum value, with or without parameters, into a Pkcs11Interop
 * mechanism object. EccCurve and SignatureAlgo hold dotted object-identifier strings for curves
 * and signature algorithms.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;
using System.ComponentModel;



namespace AlgoFoundation
{
    /// <summary>
    /// Holds per-operation time estimates reported through IDriverPerformance; each is a plain
    /// auto-property, so a value set later replaces the default with no range or sign check.
    /// </summary>
    public class AlgoPerformance : IDriverPerformance
    {
       
        public AlgoPerformance()
        {
            // All five estimates start at the same 0.1, so until configured no operation is
            // weighted differently from another; the unit is whatever the IDriverPerformance
            // consumers assume.
            EraseTime = 0.1;
            BlankCheckTime = 0.1;
            ProgrammingTime = 0.1;
            VerifyTime = 0.1;
            OverheadTime = 0.1;
        }

        #region IDriverPerformance Members

        /// <summary>
        /// The same Configurable flags sit on all five properties, so each is exposed to
        /// configuration in the same way.
        /// </summary>
        [Configurable(ConfigurationAccess.Permanent | ConfigurationAccess.ReadOnly | ConfigurationAccess.Writeable)]
        public double EraseTime { get; set; }

        [Configurable(ConfigurationAccess.Permanent | ConfigurationAccess.ReadOnly | ConfigurationAccess.Writeable)]
        public double BlankCheckTime { get; set; }

        [Configurable(ConfigurationAccess.Permanent | ConfigurationAccess.ReadOnly | ConfigurationAccess.Writeable)]
        public double ProgrammingTime { get; set; }

        [Configurable(ConfigurationAccess.Permanent | ConfigurationAccess.ReadOnly | ConfigurationAccess.Writeable)]
        public double VerifyTime { get; set; }

        [Configurable(ConfigurationAccess.Permanent | ConfigurationAccess.ReadOnly | ConfigurationAccess.Writeable)]
        public double OverheadTime { get; set; }
        #endregion
    }

    // Class implementing UpdateCertificate() arguments enumeration
    public class UpdateCertificateType
    {
        /// <summary>
        /// Zero equals the default of an unset int, so a certificate-type value that was never
        /// filled in reads as INVALID.
        /// </summary>
        public const int INVALID = 0;
        public const int X509 = 1;
        public const int WISUN = 2;
    }
    /// <summary>
    /// Each constant's value is a lookup key rather than data, so the caller and the issuing code
    /// must use the identical string: changing a value silently breaks the match, while renaming a
    /// field only breaks compilation of callers. The Description text can be read by reflection
    /// through System.ComponentModel to label each key.
    /// </summary>
    public class AlgoUpdateCertificateArgs
    {
        [Description("Template certificate bytes")]
        public const string TEMPLATE_CERTIFICATE = "TemplateCertBytes";
        [Description("Signing certificate bytes")]
        public const string SIGNING_CERTIFICATE = "SigningCertBytes";
        [Description("Private key bytes")]
        public const string PRIVATE_KEY = "PrivateKeyBytes";
        [Description("Public key bytes")]
        public const string PUBLIC_KEY = "PublicKeyBytes";
        [Description("Public key algorithm OID")]
        public const string PUBLIC_KEY_ALG_OID = "PublicKeyAlgOid";
        [Description("Serial number bytes")]
        public const string SERIAL_NUMBER = "SerialNoBytes";
        [Description("Subject Common Name (CN) string")]
        public const string SUBJECT_COMMON_NAME = "SubjectCnString";
        [Description("Start date string")]
        public const string START_DATE = "StartDateString";
        [Description("End date string")]
        public const string END_DATE = "EndDateString";
        [Description("Subject Alternative Name (SAN) string")]
        public const string SUBJECT_ALTERNATIVE_NAME = "SubjectAltNameString";
        [Description("Signature OID string")]
        public const string SIGNATURE_OID = "SignatureOidString";
        [Description("Distinguished Name (DN) pairs string")]
        public const string DISTINGUISHED_NAME_PAIRS = "DistinguishedNamePairsString";
        /// <summary>
        /// The integer under this key is one of the UpdateCertificateType codes, for example 1 for
        /// X509 or 2 for WISUN, with 0 meaning INVALID.
        /// </summary>
        [Description("CertificateType (class) integer")]
        public const string CERTIFICATE_TYPE = "CertificateTypeInt";
        [Description("Wi-SUN Customer Sub OID string")]
        public const string WISUN_CUSTOMER_SUB_OID = "WiSunCustomerSubOidString";
    }

    // Class implementing supported CKM names using constent string
    public class AlgoUseCaseMechanisms
    {
        /// <summary>
        /// Each value spells its own constant name exactly, so keep the two identical when adding
        /// entries.
        /// </summary>
        public const string CKM_SHA256_RSA_PKCS = "CKM_SHA256_RSA_PKCS";
        public const string CKM_SHA256_RSA_PKCS_PSS = "CKM_SHA256_RSA_PKCS_PSS";
        public const string CKM_SHA384_RSA_PKCS = "CKM_SHA384_RSA_PKCS";
        public const string CKM_ECDSA_SHA256 = "CKM_ECDSA_SHA256";
        public const string CKM_ECDSA = "CKM_ECDSA";
        public const string CKM_ECDSA_SHA384 = "CKM_ECDSA_SHA384";
        public const string CKM_EC_KEY_PAIR_GEN = "CKM_EC_KEY_PAIR_GEN";
        public const string CKM_ECDSA_KEY_PAIR_GEN = "CKM_ECDSA_KEY_PAIR_GEN";
        public const string CKM_AES_KEY_GEN = "CKM_AES_KEY_GEN";
        public const string CKM_AES_CBC_PAD = "CKM_AES_CBC_PAD";
        public const string CKM_AES_CFB128 = "CKM_AES_CFB128";
        public const string CKM_RSA_PKCS_KEY_PAIR_GEN = "CKM_RSA_PKCS_KEY_PAIR_GEN";
        public const string CKM_SHA1_RSA_PKCS = "CKM_SHA1_RSA_PKCS";
        public const string CKM_RSA_X9_31_KEY_PAIR_GEN = "CKM_RSA_X9_31_KEY_PAIR_GEN";
        public const string CKM_AES_CMAC = "CKM_AES_CMAC";
        public const string CKM_AES_CMAC_GENERAL = "CKM_AES_CMAC_GENERAL";
        public const string CKM_ECDH1_DERIVE = "CKM_ECDH1_DERIVE";
        public const string CKM_AES_OFB0 = "CKM_AES_OFB0";
        public const string CKM_AES_OFB1 = "CKM_AES_OFB1";
        public const string CKM_AES_OFB2 = "CKM_AES_OFB2";
        public const string CKM_AES_OFB3 = "CKM_AES_OFB3";

        /// <summary>
        /// The class has no fields, so an instance only serves as a handle for the two
        /// GetMechanismObject overloads.
        /// </summary>
        public AlgoUseCaseMechanisms()
        {
            // Do nothing
        }

        // This method constructs Mechanism object from given parameters
        // Algo client can use the Mechanism object in calling relevant PKCS#11 interface 
        public IMechanism GetMechanismObject(Enum ckm, IMechanismParams parms)
        {
            IMechanism ret;
            // A new factory is made on every call, so calls share nothing and can run
            // independently.
            MechanismFactory f = new MechanismFactory();
            // Null parameters give a bare mechanism, otherwise the parameter object is attached;
            // the Enum argument is unboxed to CKM only at run time, so the compiler does not check
            // that the caller passed a CKM value.
            if (parms == null)
                ret = f.Create((CKM)ckm);
            else
                ret = f.Create((CKM)ckm, parms);

            return ret;
        }

        // This method constructs Mechanism object from given parameters
        // Algo client can use the Mechanism object in calling relevant PKCS#11 interface
        public IMechanism GetMechanismObject(Enum ckm, byte[] parms = null)
        {
            IMechanism ret;
            // This overload takes raw parameter bytes, and its null default means a one-argument
            // call such as GetMechanismObject(ckm) lands here and gets a bare mechanism.
            MechanismFactory f = new MechanismFactory();
            // A literal null as the second argument fits both overloads and will not compile
            // unless cast to byte[] or IMechanismParams.
            if (parms == null)
                ret = f.Create((CKM)ckm);
            else
                ret = f.Create((CKM)ckm, parms);

            return ret;
        }

    }

    /// <summary>
    /// Maps curve names to dotted OID strings; this code only stores them as text and never parses
    /// or checks them.
    /// </summary>
    public class EccCurve
    {
        public const string ECC_P_192_CURVE = "1.2.840.10045.3.1.1";
        public const string ECC_P_224_CURVE = "1.3.132.0.33";
        public const string ECC_P_256_CURVE = "1.2.840.10045.3.1.7";
        public const string ECC_P_384_CURVE = "1.3.132.0.34";
        public const string ECC_P_521_CURVE = "1.3.132.0.35";
        public const string ECC_B_163_CURVE = "1.3.132.0.15";
        public const string ECC_B_233_CURVE = "1.3.132.0.27";
        public const string ECC_B_283_CURVE = "1.3.132.0.17";
        public const string ECC_B_409_CURVE = "1.3.132.0.37";
        public const string ECC_B_571_CURVE = "1.3.132.0.39";
        public const string ECC_K_163_CURVE = "1.3.132.0.1";
        public const string ECC_K_233_CURVE = "1.3.132.0.26";
        public const string ECC_K_283_CURVE = "1.3.132.0.16";
        public const string ECC_K_409_CURVE = "1.3.132.0.36";
        public const string ECC_K_571_CURVE = "1.3.132.0.38";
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
    /// <summary>
    /// Signature algorithm OIDs in the same dotted-string form; nothing here links them to the
    /// mechanism names above, so a caller must choose a matching hash and key type itself.
    /// </summary>
    public class SignatureAlgo
    {
        public const string SHA256_ECDSA = "1.2.840.10045.4.3.2";
        public const string SHA384_ECDSA = "1.2.840.10045.4.3.3";
        public const string SHA1_RSA = "1.2.840.113549.1.1.5";
        public const string SHA256_RSA = "1.2.840.113549.1.1.11";
        public const string SHA384_RSA = "1.2.840.113549.1.1.12";
    }
}
