/*
 * Empty attribute that can be applied repeatedly to classes and properties.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple =true)]
    public class AlterValueAttribute : Attribute
    {


    }

}
