/*
 * Two enums used by KeyAttribute: KeyName gives the kind of key and KeyType its value kind; each
 * ends with the member KeyAttribute uses as its default.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    public enum KeyName
    {
        Primary,
        Identity,
        AutoPrimary,
        Unique,
        Index,
        Foreign,
        NoKey
    }
    public enum KeyType
    {
        Guid,
        Int,
        BigInt,
        String,
        Property,
        Image,
        File,
        NoType
    }
}
