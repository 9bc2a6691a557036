/*
 * Enum of column-level schema actions, with NoAction as the empty choice.
 */
using PelvoNia.EntityFramework.Attributes;


namespace PelvoNia.EntityFramework.Models
{
    public enum DbAction
    {
        AddColumn,
        DropColumn,
        RenameColumn,
        ChangeType,
        NoAction
    }

}
