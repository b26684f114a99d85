/*
 * Checks GS1CheckDigit and SerialShippingContainerCode against known codes. The check digit weighs
 * the digits 3 and 1 alternately, starting from the rightmost, and gives (10 − sum mod 10) mod 10.
 * Whole-string and (start, length) calls are tried, and so are the ways non-digits, null and empty
 * ranges fail.
 */
using System;
using Xunit;
using Zaldazo.Logistics.BLL.BaseRegisters.Cargos;

namespace VallaNix.Tests
{
    /// <summary>
    /// The GS1 mod-10 check digit and the SSCC-18 package-code validation built on it.
    /// </summary>
    public class CargoCodeTests
    {
        [Fact]
        public void CheckDigitWeighsThreeOneFromTheRight()
        {
            // 2×3 + 1×1 = 7, and (10 − 7) mod 10 = 3.
            Assert.Equal('3', GS1CheckDigit.ComputeCheckDigit("12"));
            Assert.Equal('7', GS1CheckDigit.ComputeCheckDigit("10614141123456789"));
            // An empty string sums to 0, which gives 0.
            Assert.Equal('0', GS1CheckDigit.ComputeCheckDigit(""));
            // Start 2 and length 17 skip the two letters and cover the digits of the line above,
            // so the result is the same.
            Assert.Equal('7', GS1CheckDigit.ComputeCheckDigit("xx10614141123456789", 2, 17));
        }

        [Fact]
        public void NonDigitsThrowOrFail()
        {
            Assert.Throws<FormatException>(() => GS1CheckDigit.ComputeCheckDigit("12a"));
            // Digits of another script count as non-digits.
            Assert.Throws<FormatException>(() => GS1CheckDigit.ComputeCheckDigit("١٢"));
            Assert.False(GS1CheckDigit.TryComputeCheckDigit("12a", out _));
            Assert.False(GS1CheckDigit.TryComputeCheckDigit(null, out _));
            // Start 1 with length 2 runs past the end of a two-character string.
            Assert.Throws<ArgumentOutOfRangeException>(() => GS1CheckDigit.ComputeCheckDigit("12", 1, 2));
        }

        [Fact]
        public void CheckDigitIsTheLastCharacter()
        {
            // The digit of "12" is 3, so "123" holds and "124" does not.
            Assert.True(GS1CheckDigit.HasCorrectCheckDigit("123"));
            Assert.False(GS1CheckDigit.HasCorrectCheckDigit("124"));
            // With no character there is no check digit to compare, so the result is false.
            Assert.False(GS1CheckDigit.HasCorrectCheckDigit(""));
            Assert.False(GS1CheckDigit.HasCorrectCheckDigit("123", 0, 0));
        }

        [Fact]
        public void Sscc18NeedsEighteenDigitsWithTheRightCheckDigit()
        {
            Assert.True(SerialShippingContainerCode.IsValidSscc18("106141411234567897"));
            Assert.False(SerialShippingContainerCode.IsValidSscc18("106141411234567898"));
            // Seventeen digits fail on their length alone.
            Assert.False(SerialShippingContainerCode.IsValidSscc18("10614141123456797"));
            // The AI form needs "00" before the 18 digits, so "01" or no prefix fails.
            Assert.True(SerialShippingContainerCode.IsValidApplicationIdentifierAndSscc18("00106141411234567897"));
            Assert.False(SerialShippingContainerCode.IsValidApplicationIdentifierAndSscc18("01106141411234567897"));
            Assert.False(SerialShippingContainerCode.IsValidApplicationIdentifierAndSscc18("106141411234567897"));
        }
    }
}
