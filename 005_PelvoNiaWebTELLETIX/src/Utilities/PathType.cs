/*
 * Kinds of file path, numbered Image 0 to TIF 5.
 */
namespace PelvoNia.Web.TELLETIX.Utilities;

public enum PathType
{
    Image = 0,
    Audio = 1,
    Video = 2,
    Document = 3,
    None = 4,
    TIF = 5
}
