/*
 * Enum of condition kinds: the logical joins And and AndOr, plus six comparison operators.
 */
namespace PelvoNia.EntityFramework.TableDesign
{
    public enum QueryType
    {
        And,AndOr,Equal,NotEqual,Greater,Less,GreaterOrEqual,LessOrEqual
      
    }
}
