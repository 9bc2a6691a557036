/*
 * Two-member enum naming how an expression is used: Parameter or Declared.
 */
namespace PelvoNia.EntityFramework.Store
{
    public enum ExpressionUsedType
    {
        Parameter,
        Declared
    }
  
}
