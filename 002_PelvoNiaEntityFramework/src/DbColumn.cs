/*
 * Plain holder for one mapped column: its reflected property, CLR type, DbType, DbKeyType,
 * DbAction and DbNull values, name, value and a free Tag object.
 */
using PelvoNia.EntityFramework.Models;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class DbColumn
    {
        public PropertyInfo PropertyInfo { get; set; }
        public DbType Type { get; set; }
        public Type PropertyType { get; set; }
        public DbKeyType KeyType { get; set; }
        public DbAction Action { get; set; }
        public DbNull DbNull { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public object Tag { get; set; }
    }
}
