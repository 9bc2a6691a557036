/*
 * Lowercases the first character of a string and copies the rest unchanged, so "UserName" becomes
 * "userName".
 */
namespace PelvoNia.Web.TELLETIX
{
    using System;
    using System.Linq;
    using System.Text;
    public class NameConversion
    {
        /// <summary>
        /// Only the first character changes, so "USER" gives "uSER"; an empty string returns empty
        /// and null throws when enumerated.
        /// </summary>
        public static string camelCase(string text)
        {
            StringBuilder stringBuilder = new StringBuilder();

            int count = 0;
            foreach (char c in text)
            {
                if (count == 0)
                {
                    stringBuilder.Append(c.ToString().ToLower());
                }
                else
                {
                    stringBuilder.Append(c);
                }
                count++;
            }

            return stringBuilder.ToString();
        }
    }
}
