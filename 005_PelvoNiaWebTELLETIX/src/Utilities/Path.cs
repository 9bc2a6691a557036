/*
 * Marks a path as an image only for the exact lowercase extensions .png, .jpg and .jpeg, returns
 * PathType.None otherwise, and passes extension lookup through to System.IO.Path.
 */
using System.IO;

namespace PelvoNia.Web.TELLETIX.Utilities
{
    public class Path
    {
        public static PathType GetPathType(string path)
        {
            var ext = System.IO.Path.GetExtension(path);
            if (ext==".png" || ext==".jpg" || ext==".jpeg")
            {
                return PathType.Image;
            }
            return PathType.None;
        }
        public static string GetExtension(string path)
        {
            return System.IO.Path.GetExtension(path);
        }
    }
}
