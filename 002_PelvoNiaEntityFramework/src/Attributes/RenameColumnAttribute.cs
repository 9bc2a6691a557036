/*
 * ColumnActionAttribute that holds a rename; its constructor stores the old and new column names
 * exactly as given, without checking them.
 */
namespace PelvoNia.EntityFramework.Attributes
{
    public class RenameColumnAttribute : ColumnActionAttribute
    {
        public string OldName { get; set; }
        public string NewName { get; set; }
        public RenameColumnAttribute(string oldname, string newname)
        {
            this.OldName = oldname;
            this.NewName = newname;
        }
    }

}
