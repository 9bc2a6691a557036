/*
 * Marker attribute with no data; without an AttributeUsage it can be placed on any target.
 */
namespace PelvoNia.Web.TELLETIX.Attributes
{
    public class NullAttribute : Attribute
    {
    }
}
