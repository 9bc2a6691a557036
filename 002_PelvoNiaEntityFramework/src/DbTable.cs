/*
 * Holds a table's name and column list, which the SQL builders read.
 */
using System.Collections.Generic;

namespace PelvoNia.EntityFramework
{
    public class DbTable
    {
        public string Name { get; set; }
        public IEnumerable<DbColumn> Columns { get; set; }
    }
}
