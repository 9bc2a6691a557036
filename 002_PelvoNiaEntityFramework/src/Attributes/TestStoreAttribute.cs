/*
 * Empty method attribute that can be repeated and carries no data.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class TestStoreAttribute : Attribute
    {

    }
}
