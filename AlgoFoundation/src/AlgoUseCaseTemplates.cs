/*
 * Builds PKCS#11 attribute templates, as lists of Pkcs11Interop IObjectAttribute, describing the
 * key objects the driver creates, generates or searches for: ECDSA private and public keys, RSA
 * key pairs, AES secret keys and a secret object that holds a hash value. Each method builds a
 * fresh list from a new ObjectAttributeFactory, so callers may append or change entries without
 * affecting other calls. Every template sets CKA_TOKEN false, which makes the objects session
 * objects that vanish when the session closes. The private-key and AES builders share one switch:
 * a non-extractable key is marked sensitive, while an extractable one is marked non-sensitive and
 * extractable. The string constants are template names, and none of the methods here reads them.
 */
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;

namespace AlgoFoundation
{
    /// <summary>
    /// Holds no state and every method uses only locals, so one instance can serve any number of
    /// calls.
    /// </summary>
    public class AlgoUseCaseTemplates
    {
        /// <summary>
        /// ECDSA public key dummy
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_DUMMY = "ECDSA_PUBLIC_KEY_DUMMY";

        /// <summary>
        /// ECDSA private key dummy
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_DUMMY = "ECDSA_PRIVATE_KEY_DUMMY";
        
        /// <summary>
        /// Sign the data with SHA256
        /// </summary>
        public const string ECC_PRIVATE_SIGNING_KEY_TEMPLATE = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";

        /// <summary>
        /// ECC
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_TEMPLATE = "ECDSA_PUBLIC_KEY_TEMPLATE";

        /// <summary>
        /// ECC
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_TEMPLATE = "ECDSA_PRIVATE_KEY_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-521
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_521_TEMPLATE = "ECDSA_PUBLIC_KEY_521_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-521
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_521_TEMPLATE = "ECDSA_PRIVATE_KEY_521_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE P-192
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_192_TEMPLATE = "ECDSA_PUBLIC_KEY_192_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-192
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_192_TEMPLATE = "ECDSA_PRIVATE_KEY_192_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-224
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_224_TEMPLATE = "ECDSA_PUBLIC_KEY_224_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-224
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_224_TEMPLATE = "ECDSA_PRIVATE_KEY_224_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-256
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_256_TEMPLATE = "ECDSA_PUBLIC_KEY_256_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-256
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_256_TEMPLATE = "ECDSA_PRIVATE_KEY_256_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-384
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_384_TEMPLATE = "ECDSA_PUBLIC_KEY_384_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE P-384
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_384_TEMPLATE = "ECDSA_PRIVATE_KEY_384_TEMPLATE";

        /// <summary>
        /// ECC CURVE Brainpool P-256r1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_BRAINPOOL_P256_R1_TEMPLATE = "ECDSA_PUBLIC_KEY_BRAINPOOL_P256_R1_TEMPLATE";

        /// <summary>
        /// ECC CURVE Brainpool P-256r1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_BRAINPOOL_P256_R1_TEMPLATE = "ECDSA_PRIVATE_KEY_BRAINPOOL_P256_R1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE Brainpool P-384r1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_BRAINPOOL_P384_R1_TEMPLATE = "ECDSA_PUBLIC_KEY_BRAINPOOL_P384_R1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE Brainpool P-384r1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_BRAINPOOL_P384_R1_TEMPLATE = "ECDSA_PRIVATE_KEY_BRAINPOOL_P384_R1_TEMPLATE";

        /// <summary>
        /// ECC CURVE Brainpool P-512r1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_BRAINPOOL_P512_R1_TEMPLATE = "ECDSA_PUBLIC_KEY_BRAINPOOL_P512_R1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE Brainpool P-512r1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_BRAINPOOL_P512_R1_TEMPLATE = "ECDSA_PRIVATE_KEY_BRAINPOOL_P512_R1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE P-192k1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_SEC_P192_K1_TEMPLATE = "ECDSA_PUBLIC_KEY_SEC_P192_K1_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-192k1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_SEC_P192_K1_TEMPLATE = "ECDSA_PRIVATE_KEY_SEC_P192_K1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE P-224k1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_SEC_P224_K1_TEMPLATE = "ECDSA_PUBLIC_KEY_SEC_P224_K1_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-224k1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_SEC_P224_K1_TEMPLATE = "ECDSA_PRIVATE_KEY_SEC_P224_K1_TEMPLATE";
        
        /// <summary>
        /// ECC CURVE P-256k1
        /// </summary>
        public const string ECDSA_PUBLIC_KEY_SEC_P256_K1_TEMPLATE = "ECDSA_PUBLIC_KEY_SEC_P256_K1_TEMPLATE";

        /// <summary>
        /// ECC CURVE P-256k1
        /// </summary>
        public const string ECDSA_PRIVATE_KEY_SEC_P256_K1_TEMPLATE = "ECDSA_PRIVATE_KEY_SEC_P256_K1_TEMPLATE";

        /// <summary>
        /// AES
        /// </summary>
        public const string AES_KEY_TEMPLATE = "AES_KEY_TEMPLATE";

        /// <summary>
        /// AES
        /// </summary>
        public const string AES_GENERATE_KEY_TEMPLATE = "AES_GENERATE_KEY_TEMPLATE";

        /// <summary>
        /// AES Extractable
        /// </summary>
        public const string AES_KEY_TEMPLATE_EXTRACTABLE = "AES_KEY_TEMPLATE_EXTRACTABLE";

        /// <summary>
        /// Hash
        /// </summary>
        public const string HASH_TEMPLATE = "HASH_TEMPLATE";

        /// <summary>
        /// RSA
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE = "RSA_PUBLIC_KEY_TEMPLATE";

        /// <summary>
        /// RSA
        /// </summary>
        public const string RSA_PRIVATE_KEY_TEMPLATE = "RSA_PRIVATE_KEY_TEMPLATE";        

        /// <summary>
        /// RSA 512
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_512 = "RSA_PUBLIC_KEY_TEMPLATE_512";

        /// <summary>
        /// RSA 1024
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_1024 = "RSA_PUBLIC_KEY_TEMPLATE_1024";

        /// <summary>
        /// RSA 1152
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_1152 = "RSA_PUBLIC_KEY_TEMPLATE_1152";

        /// <summary>
        /// RSA 2048
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_2048 = "RSA_PUBLIC_KEY_TEMPLATE_2048";

        /// <summary>
        /// RSA 3072
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_3072 = "RSA_PUBLIC_KEY_TEMPLATE_3072";

        /// <summary>
        /// RSA 4096
        /// </summary>
        public const string RSA_PUBLIC_KEY_TEMPLATE_4096 = "RSA_PUBLIC_KEY_TEMPLATE_4096";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_512 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_512";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1024 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1024";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1152 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1152";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_2048 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_2048";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_3072 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_3072";

        /// <summary>
        /// RSA Generate Public
        /// </summary>
        public const string RSA_GENERATE_PUBLIC_KEY_TEMPLATE_4096 = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_4096";

        /// <summary>
        /// RSA Generate Private
        /// </summary>
        public const string RSA_GENERATE_PRIVATE_KEY_TEMPLATE = "RSA_GENERATE_PRIVATE_KEY_TEMPLATE";

        /// <summary>
        /// ECC Signing(D)
        /// </summary>
        /// <returns></returns>
        public List<IObjectAttribute> GetEccSigningKeyAttributes(string label)
        {
            // Private ECDSA key allowed to sign. CKA_PRIVATE true means the object is reachable
            // only after user login, and because there is no CKA_SENSITIVE or CKA_EXTRACTABLE
            // entry, both stay at the token's defaults.
            var objectAttributeFactory = new ObjectAttributeFactory();
            // Six attributes; if this list is used as a search template, an object must match all
            // six, including the exact label.
            return new List<IObjectAttribute>
            {
                objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_ECDSA),
                objectAttributeFactory.Create(CKA.CKA_PRIVATE, true),
                objectAttributeFactory.Create(CKA.CKA_TOKEN, false),
                objectAttributeFactory.Create(CKA.CKA_LABEL, label),
                objectAttributeFactory.Create(CKA.CKA_SIGN, true)
            };
        }

        /// <summary>
        /// Public Key Attributes
        /// </summary>
        /// <returns></returns>
        public List<IObjectAttribute> GetPublicKeyAttributes(string label)
        {
            // Public counterpart for ECDSA verification. It has no CKA_EC_PARAMS entry, so nothing
            // in this template fixes the curve or key size.
            var objectAttributeFactory = new ObjectAttributeFactory();
            return new List<IObjectAttribute>
            {
                objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_ECDSA),
                objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
                objectAttributeFactory.Create(CKA.CKA_PRIVATE, false),
                objectAttributeFactory.Create(CKA.CKA_TOKEN, false),
                objectAttributeFactory.Create(CKA.CKA_LABEL, label),
                objectAttributeFactory.Create(CKA.CKA_VERIFY, true)
            };
        }

        /// <summary>
        /// Returns the private Key attributes
        /// </summary>
        /// <param name="label">1.2.840.10045.3.1.7 is secp256r1</param>
        /// <returns></returns>
        public List<IObjectAttribute> GetPrivateKeyAttributes(string label = EccCurve.ECC_P_256_CURVE, bool extractable = false)
        {
            // The label only names the object. Its default is the P-256 curve OID text, stored as
            // CKA_LABEL, and it does not select a curve because no CKA_EC_PARAMS entry is added.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var privateKeyAttributes = new List<IObjectAttribute>();

            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_ECDSA));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_PRIVATE, true));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, label));
            // Example: extractable false yields seven attributes, with CKA_SENSITIVE true before
            // CKA_SIGN; extractable true yields eight, with CKA_SENSITIVE false and
            // CKA_EXTRACTABLE true before CKA_SIGN.
            if(extractable == false)
            {
                // A sensitive key never reveals CKA_VALUE in plain form; CKA_EXTRACTABLE is left
                // out, so whether the key can be wrapped follows the token default.
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, true));
            }
            else
            {
                // Both flags are needed for CKA_VALUE to be readable, because PKCS#11 hides the
                // value when the key is sensitive or not extractable.
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, false));
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_EXTRACTABLE, true));
            }
            // Added last in both branches, so the key can sign whichever extractability was
            // chosen.
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SIGN, true));

            return privateKeyAttributes;
        }

        /// <summary>
        /// RSA master template
        /// </summary>
        /// <returns></returns>
        public List<IObjectAttribute> GetRsaPublicKeyAttributes()
        {
            // With generate false the length is ignored, giving a six-attribute template for
            // describing or finding an existing RSA public key.
            return GetRsaPublicKey(false, 0);
        }

        /// <summary>
        /// RSA master template
        /// </summary>
        /// <returns></returns>
        public List<IObjectAttribute> GetRsaPublicKeyAttributesGenerate(ulong length = 1024)
        {
            // The length defaults to 1024 bits. For example, 2048 appends CKA_MODULUS_BITS 2048
            // and the public exponent, giving eight attributes in all.
            return GetRsaPublicKey(true, length);
        }

        /// <summary>
        /// RSA master template
        /// </summary>
        /// <returns></returns>
        private List<IObjectAttribute> GetRsaPublicKey(bool generate, ulong length)
        {
            // Shared builder for both RSA public variants; generate decides whether the size and
            // exponent entries are appended after the six common ones.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var publicKeyAttributes = new List<IObjectAttribute>();

            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA));
            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY));
            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_PRIVATE, false));
            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            // Every RSA key, public and private, gets the fixed label "Rsa", so a search by label
            // alone can match several objects in the session.
            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, "Rsa"));
            publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_VERIFY, true));
            if(generate == true)
            {
                // The modulus size in bits is passed as ulong to match the CK_ULONG type of
                // CKA_MODULUS_BITS.
                publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_MODULUS_BITS, length));
                // The big-endian bytes 01 00 01 form the public exponent 65537.
                publicKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 }));
            }

            return publicKeyAttributes;
        }

       /// <summary>
       /// Used for RSA private key keywork
       /// </summary>
       /// <param name="extractable"></param>
       /// <returns></returns>
        public List<IObjectAttribute> GetRsaPrivateKeyAttributes(bool extractable = false)
        {
            // RSA private key for signing. It uses the same sensitive/extractable switch as the
            // ECDSA private key and the same fixed label as the RSA public key. It carries no
            // size, since key-pair generation takes the modulus from the public template.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var privateKeyAttributes = new List<IObjectAttribute>();

            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_PRIVATE, true));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, "Rsa"));
            
            // The default false gives seven attributes; true replaces the sensitive flag and adds
            // CKA_EXTRACTABLE, giving eight.
            if (extractable == false)
            {
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, true));
            }
            else
            {
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, false));
                privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_EXTRACTABLE, true));
            }

            privateKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SIGN, true));

            return privateKeyAttributes;
        }

        /// <summary>
        /// AES
        /// </summary>
        /// <param name="length">Key length in bytes</param>
        /// <returns></returns>
        public List<IObjectAttribute> GetAesKeyAttributes(ulong length)
        {
            // A call such as GetAesKeyAttributes(32) binds to this single-argument form, not the
            // overload below, because C# prefers the candidate that needs no default arguments.
            // This form has no CKA_SIGN and leaves sensitivity to the token default.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var secretKeyAttributes = new List<IObjectAttribute>();

            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES));
            // Zero leaves CKA_VALUE_LEN out, so the length is set by the token or by a value
            // supplied elsewhere; for example, 32 requests a 256-bit key.
            if (length != 0)
            {
                secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_VALUE_LEN, length));
            }
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_ENCRYPT, true));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_DECRYPT, true));
            // Every AES key from either overload gets this same generic label.
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, "AES Key"));

            return secretKeyAttributes;
        }

        /// <summary>
        /// AES
        /// </summary>
        /// <param name="length">Key length in bytes</param>
        /// <returns></returns>
        public List<IObjectAttribute> GetAesKeyAttributes(ulong length, bool extractable = false)
        {
            // Reached only when extractable is passed explicitly, for example
            // GetAesKeyAttributes(16, true); unlike the single-argument form, it allows signing
            // and sets sensitivity.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var secretKeyAttributes = new List<IObjectAttribute>();

            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES));
            if (length != 0)
            {
                secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_VALUE_LEN, length));
            }
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_ENCRYPT, true));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_DECRYPT, true));
            // CKA_SIGN lets the secret key drive MAC mechanisms such as the CMAC entries in
            // AlgoUseCaseMechanisms, since PKCS#11 runs MACs through the sign operation.
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SIGN, true));
            secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, "AES Key"));

            // False adds only CKA_SENSITIVE true; true adds sensitive false plus extractable true,
            // so the key value can leave the module.
            if (extractable == false)
            {
                secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, true));
            }
            else
            {
                secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, false));
                secretKeyAttributes.Add(objectAttributeFactory.Create(CKA.CKA_EXTRACTABLE, true));
            }

            // Returns eight attributes for a non-zero length that is not extractable, or nine when
            // extractable; a zero length removes one.
            return secretKeyAttributes;
        }

        /// <summary>
        /// Key template
        /// Used for data digestion
        /// </summary>
        /// <param name="length">Length in bytes(SHA1:20, SHA256:32)</param>
        /// <returns></returns>
        public List<IObjectAttribute> GetHashAttributes(ulong length)
        {
            // Describes an AES-typed secret object that carries a hash value, for example with
            // length 32. It has no encrypt, decrypt or sign rights.
            var objectAttributeFactory = new ObjectAttributeFactory();
            var hashAttributes = new List<IObjectAttribute>();

            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY));
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES));
            // Zero omits CKA_VALUE_LEN, giving six attributes instead of seven.
            if (length != 0)
            {
                hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_VALUE_LEN, length));
            }
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_LABEL, "Hash value"));
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_TOKEN, false));
            // CKA_PRIVATE true still requires a logged-in session to see the object.
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_PRIVATE, true));
            // Extractable true together with sensitive false is the combination under which
            // CKA_VALUE can be read back, so the stored hash bytes can be retrieved.
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_EXTRACTABLE, true));
            hashAttributes.Add(objectAttributeFactory.Create(CKA.CKA_SENSITIVE, false));

            return hashAttributes;
        }
    }
}
