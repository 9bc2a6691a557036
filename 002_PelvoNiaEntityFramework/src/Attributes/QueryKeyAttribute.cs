/*
 * Empty property attribute that can be repeated and carries no data.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class QueryKeyAttribute : Attribute
    {

    }
}
