/*
 * Holds descriptive fields for one file and sorts a file name into Image, Audio, Video or Document
 * by its extension. The properties are plain values set by callers; only FileType has logic, and
 * it depends on the constants in ImageFormat, AudioFormat and VideoFromat.
 */
namespace PelvoNia.Web.TELLETIX
{
    using System; 
    using System.IO;
    public class FileModel
    {
        public string FileFirstLetterName { get; set; }
        public string FormattedDate { get; set; }
        public DateTime DateTime { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string FilePath { get; set; }
        public string Type { get; set; }
        public string Size { get; set; }

        /// <summary>
        /// Returns the category for the extension of the given name, for example "Clip.MOV" gives
        /// ".mov" and so "Video", while "Notes.PDF" gives ".pdf", which matches no label and
        /// returns "Document".
        /// </summary>
        public static string FileType(string FileName)
        {
            string type = string.Empty;
            // Lowercasing first makes the match case-insensitive against the lowercase labels; a
            // null name throws here.
            FileName = FileName.ToLower();
            switch (Path.GetExtension(FileName))
            {
                case ImageFormat.BMP:
                case ImageFormat.GIF:
                case ImageFormat.PNG:
                case ImageFormat.JPG:
                case ImageFormat.Icon:
                case ImageFormat.FlashPix:
                case ImageFormat.JPEG:
                case ImageFormat.PICT:
                case ImageFormat.TIFF:
                    type = "Image";
                    break;
                case AudioFormat.MP3:
                case AudioFormat.M4A:
                case AudioFormat.WAV:
                case AudioFormat.WMA:
                case AudioFormat.MIDI:
                case AudioFormat.AU:
                    type = "Audio";
                    break;
                case VideoFromat.M4V:
                case VideoFromat.MP4:
                case VideoFromat.AVI:
                case VideoFromat.OGG:
                // A lowercased extension can never equal the uppercase VideoFromat.MOV, so the
                // lowercase literal stands in its place.
                case ".mov":
                case VideoFromat.WEBM:
                case VideoFromat.DV:
                    type = "Video";
                    break;
                // Also reached when the name has no extension, since Path.GetExtension then
                // returns an empty string.
                default:
                    type = "Document";
                    break;
            }
            return type;

        }
    }

}
