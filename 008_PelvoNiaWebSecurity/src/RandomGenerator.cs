/*
 * Produces random digit strings and random character strings using the platform's cryptographic
 * random number generator. RandomGenerator either draws each digit on its own or samples digits
 * from the decimal text of one random integer. RandomString joins large random integers into a
 * digit string, then turns each digit into one character from a ten-row table, at an index whose
 * range depends on the digit. The table comes from ContentDictionary when it is set, and otherwise
 * from a built-in set that is rebuilt on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace PelvoNia.Web.Security
{
    public class RandomGenerator
    {
        public static long Tick { get => DateTime.Now.Ticks; }
        /// <summary>
        /// Each digit is drawn separately in the range 0–9, so leading zeros can occur, and a digit
        /// count of zero or less returns an empty string.
        /// </summary>
        public static string GenerateUnSafeNumber(int digit)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < digit; i++)
            {
                int number = RandomNumberGenerator.GetInt32(0, 10);
                stringBuilder.Append(number);
            }
            return stringBuilder.ToString();
        }


        public static string GenerateNumber(int digit)
        {
            try
            {
                // The upper bound is exclusive, so the text of this value has 1 to 10 digits.
                var randomNumber = RandomNumberGenerator.GetInt32(0, Int32.MaxValue);
                var numberString = randomNumber.ToString();
                return pickRandom(numberString, digit);
            }
            catch 
            {
                // Any exception from the sampling path falls back to drawing the digits one by
                // one.
                return GenerateUnSafeNumber(digit);
            }

        }

        private static string pickRandom(string numberString, int digit)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < digit; i++)
            {
                // Only the first Length − 2 characters can be picked. For example, with 4831, max
                // is 2, so each output digit is '4' or '8'. With a text of two or fewer
                // characters, the bounds are invalid and GetInt32 throws.
                var max = numberString.Length - 2;
                var pos = RandomNumberGenerator.GetInt32(0, max);
                var currentChar = numberString[pos];
                stringBuilder.Append(currentChar);
            }
            return stringBuilder.ToString().Trim();

        }
    }

    public class RandomString
    {
        public IDictionary<int, string> ContentDictionary { get; set; }
        public RandomString()
        {

        }

        /// <summary>
        /// The digit picks the table row and GenerateLessThanTen picks the index, so the output has
        /// one character per digit. A custom table needs keys 0–9 and rows long enough for those
        /// indices.
        /// </summary>
        public string NextString(string number)
        {
            var numberList = ConvertToList(number);
            StringBuilder builder = new StringBuilder();
            IDictionary<int, string> dictionary = ContentDictionary ?? GetDictionaryContent();

            foreach (var item in numberList)
            {
                var currentString = dictionary[item].Trim();
                var position = GenerateLessThanTen(item);
                var character = currentString[position];
                builder.Append(character);
            }
            return builder.ToString().Trim();
        }

        /// <summary>
        /// get the length of number to generate
        /// </summary>
        /// <param name="count">the number to generate</param>
        private long ToLength(int count)
        {
            // The loop runs count + 1 times, so ToLength(10) returns 10^11.
            var value = "1";
            for (int i = 0; i <= count; i++)
            {
                value = $"{value}0";
            }
            return long.Parse(value);
        }
        private string GetString(int number, int minCount = 30)
        {
            StringBuilder builder = new StringBuilder();
            var amount = minCount / number;
            var length = ToLength(number);
            for (int i = 0; i < amount; i++)
            {
                // Each value is length plus a remainder below Int64.MaxValue − length, so with
                // number 10 it has 12 to 19 digits.
                var range = (ulong)(Int64.MaxValue - length);
                var val = length + (long)(BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) % range);
                builder.Append(val);
            }
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Next(20) builds two values, giving 24 to 38 characters. A minCount of 0 passes the check
        /// and returns an empty string.
        /// </summary>
        public string Next(int minCount = 20)
        {
            var min = 10;
            var isMultipleOfTen = minCount % min == 0;
            if (isMultipleOfTen)
            {
                var numberString = GetString(min, minCount);
                return NextString(numberString);
            }
            throw new Exception("The min count must be mutiple of 10");
        }

        private IDictionary<int, string> GetDictionaryContent()
        {

            IDictionary<int, string> dictionary = new Dictionary<int, string>();
            dictionary.Add(0, "LordetixTe");
            dictionary.Add(1, "lordeTixtE");
            dictionary.Add(2, "ABCDE4G8IR");
            dictionary.Add(3, "FH0J9K2LMs");
            dictionary.Add(4, "J3VK6LM7NT");
            dictionary.Add(5, "abcde1giW");
            dictionary.Add(6, "fh4j7k0lmX");
            dictionary.Add(7, "j8vk3lm5nY");
            dictionary.Add(8, "p7rs6w4yzO");
            dictionary.Add(9, "q0tx3zyr4Z");
            return dictionary;
        }

        private int GenerateLessThanTen(int position)
        {
            // The index range is 0–8 for digits 0–5, 2–8 for 6, 5–8 for 7, 4–8 for 8, and always 9
            // for 9, because GetInt32 upper bounds are exclusive.
            if (position >= 0 && position <= 5)
            {
                position = position + RandomNumberGenerator.GetInt32(4);
            }
            else if (position == 6)
            {
                position = position + RandomNumberGenerator.GetInt32(-4, 3);
            }
            else if (position == 7)
            {
                position = position + RandomNumberGenerator.GetInt32(-2, 2);
            }
            else if (position == 8)
            {
                position = position + RandomNumberGenerator.GetInt32(-4, 1);
            }
            return position;

        }

        private List<int> ConvertToList(object number)
        {
            var list = new List<int>();
            var numberString = number.ToString();
            if (!string.IsNullOrEmpty(numberString))
            {
                foreach (var item in numberString)
                {
                    if (char.IsDigit(item))
                    {
                        var charToInt = int.Parse(item.ToString());
                        list.Add(charToInt);

                    }
                }
            }
            return list;
        }
    }
}
