/*
 * Integer codes for the kind of certificate an update produces, with zero reserved as the invalid,
 * unset value.
 */
namespace AlgoFoundation
{
    public class UpdateCertificateType
    {
        public const int INVALID = 0;
        public const int X509 = 1;
        public const int WISUN = 2;
    }
}
