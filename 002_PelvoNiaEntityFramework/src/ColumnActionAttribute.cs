/*
 * Repeatable property attribute with no data, used as the base of the column-action markers.
 */
namespace PelvoNia.EntityFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ColumnActionAttribute : Attribute
    {
        public ColumnActionAttribute()
        {
        }
    }
}
