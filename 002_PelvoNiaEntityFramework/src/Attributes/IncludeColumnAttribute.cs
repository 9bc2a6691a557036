/*
 * Empty property attribute that can be applied once per property.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IncludeColumnAttribute : Attribute
    {

    }

}
