/*
 * Groups file extensions as string constants, each with a leading dot, into general files, images,
 * audio and video. FileModel.FileType uses the image, audio and video sets as switch labels to
 * classify a file name, and any extension outside those three falls to "Document". A string switch
 * compares ordinally, so a value only matches when its case is the same as the lowercased
 * extension FileType compares against.
 */
namespace PelvoNia.Web.TELLETIX
{
    /// <summary>
    /// Documents, archives, code, data and binaries; FileModel.FileType never references these, so
    /// each of them classifies as "Document" by default.
    /// </summary>
    public class FileFormat
    {
        public const string PDF = ".pdf";
        public const string Txt = ".txt";
        public const string Docx = ".docx";
        public const string Html = ".html";
        public const string Css = ".css";
        public const string Js = ".js";
        public const string Zip = ".zip";
        public const string Exe = ".exe";
        public const string MDF = ".mdf";
        public const string SQL = ".sql";
        public const string GZ = ".gz";
        public const string Module = ".module";
        public const string Dll = ".dll";
        public const string Cshtml = ".cshtml";
        public const string PHP = ".php";
        public const string CS = ".cs";
        public const string APK = ".apk";
        public const string JSON = ".json";
        public const string XLSX = ".xlsx";
        public const string PPTX = ".pptx";
        public const string Bak = ".bak";
    }
    /// <summary>
    /// Every extension here maps to "Image" in FileModel.FileType.
    /// </summary>
    public class ImageFormat
    {
        public const string JPEG = ".jpeg";
        public const string JPG = ".jpg";
        public const string GIF = ".gif";
        public const string TIFF = ".tiff";
        public const string PICT = ".pict";
        public const string PNG = ".png";
        public const string FlashPix = ".flashpix";
        public const string BMP = ".bmp";
        public const string Icon = ".ico";


    }
    /// <summary>
    /// Every extension here maps to "Audio" in FileModel.FileType.
    /// </summary>
    public class AudioFormat
    {
        public const string MIDI = ".midi";
        public const string MP3 = ".mp3";
        public const string WAV = ".wav";
        public const string AU = ".au";
        public const string WMA = ".wma";
        public const string M4A = ".m4a";


    }
    /// <summary>
    /// All of these except MOV are switch labels mapping to "Video" in FileModel.FileType.
    /// </summary>
    public class VideoFromat
    {
        public const string DV = ".dv";
        public const string AVI = ".avi";
        public const string MP4 = ".mp4";
        public const string WEBM = ".webm";
        public const string M4V = ".m4v";
        public const string OGG = ".ogg";
        /// <summary>
        /// Stored in uppercase, unlike the rest; FileModel.FileType matches the literal ".mov"
        /// instead of this constant.
        /// </summary>
        public const string MOV = ".MOV";
    }
}
