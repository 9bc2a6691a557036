/*
 * Repeatable property marker with no data; its code adds no behavior.
 */
namespace PelvoNia.EntityFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class NotMappedAttribute : Attribute
    {
        public NotMappedAttribute()
        {
        }
    }
}
