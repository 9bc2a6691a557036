/*
 * String extensions that shorten text with an ellipsis and pick out the first comma-separated
 * field.
 */
using HtmlAgilityPack;
using System;

namespace PelvoNia.Web.TELLETIX.Utilities
{
    public static class StringLength
    {
        /// <summary>
        /// A length up to the text length keeps length − 1 characters plus "...", so ("abcdef", 4)
        /// gives "abc..."; a larger length returns the text unchanged.
        /// </summary>
        public static string ExtractByLength(this string content,int length)
        {
            if (length > content.Length)
            {
                return content;
            }
            return content.Substring(0,length-1)+"...";
        }
        public static string ExtractFirstValue(this string content)
        {
            if (content.Length>0)
            {
                var values = content.Split(',');
               if (values.Length>1)
                {
                    return values[0];
                }
                return content;
            }
            return content;
        }
    }
}
