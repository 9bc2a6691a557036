/*
 * Repeatable property attribute holding a key name, key type and referenced type, which default to
 * NoKey, NoType and null.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class KeyAttribute : Attribute
    {
        public KeyName Name { get; set; } = KeyName.NoKey;
        public KeyType Type { get; set; } = KeyType.NoType;
        public Type ReferenceType { get; set; } = null;

    }

}
