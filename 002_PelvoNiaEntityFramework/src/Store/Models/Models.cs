/*
 * Two plain data holders with no behaviour: one names a value along with a type and a second name,
 * and the other pairs a name and value with an operator and a logic operator string.
 */
using System;

namespace PelvoNia.EntityFramework.Store.Models
{
    public class DataInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string OriginalName { get; set; }
        public object Value { get; set; }
    }
    public class ExpressionDataInfo
    {
        public string Operator { get; set; }
        public string Name { get; set; }
        public Object Value { get; set; }
        public string LogicOperator { get; set; }
    }
}
