/*
 * Computes and verifies GS1 mod-10 check digits over a string, or a range of one. Each public
 * overload checks its arguments and then calls TryComputePrivate. ComputeCheckDigit throws on a
 * non-digit character. TryComputeCheckDigit and HasCorrectCheckDigit return false instead.
 * HasCorrectCheckDigit computes over all but the last character of the range and compares the
 * result with that last character.
 */
using System;

namespace Zaldazo.Logistics.BLL.BaseRegisters.Cargos
{
    public static class GS1CheckDigit
    {
        public static char ComputeCheckDigit(string digits)
        {
            if (digits == null)
                throw new ArgumentNullException("digits");

            char c;
            // throwException is true, so a non-digit raises FormatException, and the bool result
            // can be ignored.
            TryComputePrivate(digits, 0, digits.Length, out c, throwException: true);
            return c;
        }

        public static char ComputeCheckDigit(string digits, int startIndex, int length)
        {
            if (digits == null)
                throw new ArgumentNullException("digits");
            // startIndex may equal the length when length is 0. An empty range yields '0', because
            // the sum stays 0.
            if (startIndex < 0 || startIndex > digits.Length)
                throw new ArgumentOutOfRangeException("startIndex");
            if (length < 0 || length > digits.Length - startIndex)
                throw new ArgumentOutOfRangeException("length");

            char c;
            TryComputePrivate(digits, startIndex, length, out c, throwException: true);
            return c;
        }

        public static bool TryComputeCheckDigit(string digits, out char checkDigit)
        {
            if (digits == null)
            {
                checkDigit = '\0';
                return false;
            }
            return TryComputePrivate(digits, 0, digits.Length, out checkDigit, throwException: false);
        }

        public static bool HasCorrectCheckDigit(string digits)
        {
            // An empty string has no check digit position. A single "0" passes, because the empty
            // prefix computes to '0'.
            if (string.IsNullOrEmpty(digits))
                return false;

            char c;
            if (!TryComputePrivate(digits, 0, digits.Length - 1, out c, throwException: false))
                return false;

            return digits[digits.Length - 1] == c;
        }

        public static bool HasCorrectCheckDigit(string digits, int startIndex, int length)
        {
            if (digits == null)
                return false;
            if (startIndex < 0 || startIndex > digits.Length)
                throw new ArgumentOutOfRangeException("startIndex");
            if (length < 0 || length > digits.Length - startIndex)
                throw new ArgumentOutOfRangeException("length");
            // A zero-length range has no room for a check digit, so it fails.
            if (length == 0)
                return false;

            char c;
            if (!TryComputePrivate(digits, startIndex, length - 1, out c, throwException: false))
                return false;

            // Compares the last character of the range itself, not the end of the whole string.
            return digits[startIndex + length - 1] == c;
        }

        private static bool TryComputePrivate(string digits, int startIndex, int length, out char checkDigit, bool throwException)
        {
            uint val = 0u;
            uint mutiplier = 3u;
            // Walks from right to left so the rightmost data digit gets weight 3, as GS1 requires,
            // whatever the total length.
            for (int i = (startIndex + length) - 1; i >= startIndex; i--)
            {
                char c = digits[i];

                if (c < '0' || c > '9')
                {
                    if (throwException)
                    {
                        string message = "GS1CheckDigit_NotDigit, Something wrong";
                        throw new FormatException(message);
                    }
                    checkDigit = '\0';
                    return false;
                }

                val += (c - 48u) * mutiplier;
                // Alternates the weights: 4 - 3 = 1, then 4 - 1 = 3.
                mutiplier = 4u - mutiplier;

                // Subtracting 100 keeps the sum small without changing its value mod 10, which is
                // all the final step uses.
                if (val > 100u)
                    val -= 100u;
            }
            // Example: "12" gives 2*3 + 1*1 = 7. 7 % 10 = 7, and 10 - 7 = 3, so the check digit is
            // '3' and "123" validates.
            uint check = val % 10u;
            if (check != 0u)
                check = 10u - check;

            // 48 is the code of '0', so 0 through 9 map to '0' through '9'.
            checkDigit = (char)(48u + check);
            return true;
        }
    }
}
