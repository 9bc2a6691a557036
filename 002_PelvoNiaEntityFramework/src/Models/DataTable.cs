/*
 * Pairs a value of type T with a column name; it holds no logic.
 */
namespace PelvoNia.EntityFramework.Models
{
    public class DataTable<T>
    {
        public T Table { get; set; }
        public string ColumnName { get; set; }
    }
}
