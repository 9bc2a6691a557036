/*
 * Plain data holders for a parsed query: a table name, left and right column conditions joined by
 * Operand, two additional columns and expression nodes; each QueryColumn carries a name, value and
 * condition text.
 */
using System.Collections.Generic;

namespace PelvoNia.EntityFramework.TableDesign
{
    public class QueryTable
    {
        public string Name { get; set; }
        public string Operand { get; set; }
        public QueryColumn LeftColumn { get; set; }
        public QueryColumn RightColumn { get; set; }
        public QueryColumn AdditionalColumn1 { get; set; }
        public QueryColumn AdditionalColumn2 { get; set; }
        public IEnumerable<ExpressionNode> Expressions { get; set; } = null;
    }

    public class QueryColumn
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string Condition { get; set; }
    }
}
