/*
 * Validates an SSCC-18, either on its own or prefixed by the two-digit application identifier
 * "00". Length and prefix are checked first, and then the GS1 check digit is verified over the 18
 * SSCC digits.
 */
namespace Zaldazo.Logistics.BLL.BaseRegisters.Cargos
{
    /// <summary>
    /// SSCC
    /// See: http://en.wikipedia.org/wiki/Serial_Shipping_Container_Code
    /// </summary>
    public static class SerialShippingContainerCode
    {
        public const string ApplicationIdentifier = "00";
        public const int LengthOfApplicationIdentifier = 2;
        public const int LengthOfSscc18 = 18;
        /// <summary>
        /// 2 identifier digits plus 18 SSCC digits.
        /// </summary>
        public const int LengthOfApplicationIdentifierAndSscc18 = 20;

        /// <summary>
        /// Validate a concatenation of SSCC application identifier (00) and SSCC-18 (see: http://en.wikipedia.org/wiki/Serial_Shipping_Container_Code)
        /// </summary>
        public static bool IsValidApplicationIdentifierAndSscc18(string code)
        {
            // Short-circuit order checks null and length before indexing. Only positions 2 to 19
            // go to the check-digit test, so the "00" prefix does not affect the weighting.
            return
                code != null
                && code.Length == LengthOfApplicationIdentifierAndSscc18
                && code[0] == '0'
                && code[1] == '0'
                && BaseRegisters.Cargos.GS1CheckDigit.HasCorrectCheckDigit(code, LengthOfApplicationIdentifier, LengthOfSscc18);
        }

        /// <summary>
        /// Validate an SSCC-18...
        /// </summary>
        public static bool IsValidSscc18(string code)
        {
            // Only the length and the check digit are checked. A non-digit character makes
            // HasCorrectCheckDigit return false rather than throw.
            return
                code != null
                && code.Length == LengthOfSscc18
                && BaseRegisters.Cargos.GS1CheckDigit.HasCorrectCheckDigit(code);
        }
    }
}
