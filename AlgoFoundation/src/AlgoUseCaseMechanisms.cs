/*
 * Names the PKCS#11 mechanisms the driver works with and turns a mechanism enum value into a
 * Pkcs11Interop mechanism object that can be passed to sign, key-generation or encryption calls.
 */
using System;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;

namespace AlgoFoundation
{
    public class AlgoUseCaseMechanisms
    {
        /// <summary>
        /// Each string spells a CKM enum member name exactly, so keep the spelling intact wherever
        /// these are compared with CKM names.
        /// </summary>
        public const string CKM_SHA256_RSA_PKCS = "CKM_SHA256_RSA_PKCS";
        public const string CKM_ECDSA_SHA256 = "CKM_ECDSA_SHA256";
        public const string CKM_EC_KEY_PAIR_GEN = "CKM_EC_KEY_PAIR_GEN";
        public const string CKM_ECDSA_KEY_PAIR_GEN = "CKM_ECDSA_KEY_PAIR_GEN";
        public const string CKM_AES_CBC_PAD = "CKM_AES_CBC_PAD";
        public const string CKM_RSA_PKCS_KEY_PAIR_GEN = "CKM_RSA_PKCS_KEY_PAIR_GEN";
        public const string CKM_SHA1_RSA_PKCS = "CKM_SHA1_RSA_PKCS";
        public const string CKM_AES_CMAC = "CKM_AES_CMAC";
        public const string CKM_AES_CMAC_GENERAL = "CKM_AES_CMAC_GENERAL";

        /// <summary>
        /// Used to return the mechanism object
        /// </summary>
        /// <param name="ckm">CKM</param>
        /// <returns>IMechanism</returns>
        public IMechanism GetMechanismObject(Enum ckm)
        {
           // Unboxes the Enum argument to CKM, so a null argument throws NullReferenceException;
           // the factory builds a mechanism with no parameter, which fits the hash-and-sign
           // mechanisms but not ones that need an IV, such as CBC padding.
           return new MechanismFactory().Create((CKM)ckm);
        }
    }
}
