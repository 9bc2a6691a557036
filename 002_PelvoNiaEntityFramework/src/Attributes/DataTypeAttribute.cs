/*
 * Repeatable property attribute that holds a single DbType in Type.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Property,AllowMultiple = true)]
    public class DataTypeAttribute: Attribute
    {
        public DbType Type { get; set; }
    }

}
