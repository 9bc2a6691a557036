/*
 * Kinds of URL found in HTML, numbered Image 0 to Anchor 6.
 */
namespace PelvoNia.Web.TELLETIX.Utilities;

public enum HtmlUrlType
{
    Image = 0,
    Audio = 1,
    Video = 2,
    Css = 3,
    Javascript = 4,
    Link = 5,
    Anchor = 6
}
