/*
 * Marker attribute that may be applied only to properties and carries no data.
 */
namespace PelvoNia.Web.TELLETIX.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class IgnoreAttribute : Attribute
{
}
