/*
 * Empty ColumnActionAttribute subclass that adds no members or constructor.
 */
using PelvoNia.Reflection;


namespace PelvoNia.EntityFramework.Attributes
{
    public class ChangeDataTypeAttribute : ColumnActionAttribute
    {
    }

}
