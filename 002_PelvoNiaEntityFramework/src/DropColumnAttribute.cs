/*
 * Property marker derived from ColumnActionAttribute; it carries no data of its own.
 */
namespace PelvoNia.EntityFramework
{
    public class DropColumnAttribute : ColumnActionAttribute
    {
        public DropColumnAttribute()
        {
        }
    }
}
