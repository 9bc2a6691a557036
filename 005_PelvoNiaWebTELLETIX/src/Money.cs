/*
 * Shortens a decimal amount with a T, B, M or K suffix, trying the largest unit first.
 */
namespace PelvoNia.Web.TELLETIX
{
    using System;
    public class Money
    {
        /// <summary>
        /// Scales by 10^-12, 10^-9, 10^-6 and 10^-3 in turn and returns the first magnitude of at
        /// least 1, truncated to three decimals; 1,234,567 becomes 1.234567 at the million step and
        /// returns "1.234M".
        /// </summary>
        public static string GetInAmount(decimal amount)
        {
            decimal absAmount = Math.Abs(amount * (decimal)Math.Pow(10, -12));
            if (absAmount >= 1)
            {
                return Math.Round(absAmount, 3, MidpointRounding.ToZero) + "T";
            }

            absAmount = Math.Abs(amount * (decimal)Math.Pow(10, -9));
            if (absAmount >= 1)
            {
                return Math.Round(absAmount, 3, MidpointRounding.ToZero) + "B";
            }

            absAmount = Math.Abs(amount * (decimal)Math.Pow(10, -6));
            if (absAmount >= 1)
            {
                return Math.Round(absAmount, 3, MidpointRounding.ToZero) + "M";
            }

            absAmount = Math.Abs(amount * (decimal)Math.Pow(10, -3));
            if (absAmount >= 1)
            {
                return Math.Round(absAmount, 3, MidpointRounding.ToZero) + "K";
            }

            // Magnitudes under 1000 come back unscaled with their sign, while suffixed results
            // drop the sign.
            return amount.ToString();
        }

    }
}
