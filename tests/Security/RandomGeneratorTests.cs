/*
 * Checks RandomGenerator's two digit generators for exact length and digit-only output, and
 * RandomString's mapping from digits to rows of its ContentDictionary.
 */
using System;
using System.Linq;
using PelvoNia.Web.Security;
using Xunit;

namespace Backend.Tests.Security
{
    public class RandomGeneratorTests
    {
        [Fact]
        public void GeneratedNumbersHaveTheRequestedCountOfDigits()
        {
            Assert.Matches("^[0-9]{12}$", RandomGenerator.GenerateNumber(12));
            Assert.Matches("^[0-9]{12}$", RandomGenerator.GenerateUnSafeNumber(12));
        }

        [Fact]
        public void RandomStringTakesOneCharacterPerDigitFromThatDigitsRow()
        {
            // Row d is ten copies of the letter 'a' + d, so every character names the digit it came from.
            var random = new RandomString { ContentDictionary = Enumerable.Range(0, 10).ToDictionary(d => d, d => new string((char)('a' + d), 10)) };

            // Only the digits are used: '9' gives row 9 ('j'), '1' gives row 1 ('b'), '9' gives
            // 'j' again, and '-' and 'x' add nothing.
            Assert.Equal("jbj", random.NextString("9-1x9"));
            var next = random.Next(20);
            Assert.True(next.Length >= 20, next);
            Assert.All(next, c => Assert.InRange(c, 'a', 'j'));
            // Next(20) succeeds and gives at least 20 characters, all from rows 0 to 9, while
            // Next(15) throws a plain Exception.
            Assert.Throws<Exception>(() => random.Next(15));
        }
    }
}
