/*
 * Builds single ALTER TABLE statements for one table without running them. Each method picks the
 * first column whose Action matches its kind of change and throws DatabaseException when no column
 * matches. The table is passed once to the constructor and only read, so one instance can produce
 * several statements when its columns are marked for several actions.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Models;
using System;
using System.Linq;

namespace PelvoNia.EntityFramework.Query
{
    public class ColumnQuery
    {
        private readonly DbTable _table;

        public ColumnQuery(DbTable table)
        {
            _table = table;

        }

        public string AddColumnSQL()
        {
            var addColumn = _table.Columns.FirstOrDefault(x => x.Action == DbAction.AddColumn);
            if (addColumn == null)
                throw new DatabaseException("no add column attribute found");
            // The column name is wrapped in square brackets and the type text comes from
            // DbTypeHelper; e.g. table Users with column Age gives "ALTER TABLE Users ADD [Age]"
            // followed by two spaces and the type text.
            string addSQl = $"ALTER TABLE {_table.Name} ADD {"[" + addColumn.Name + "]"}  {DbTypeHelper.GetDbTypeString(addColumn.Type)}";
            return addSQl;
        }
        public string DropColumnSQL()
        {
            var dropColumn = _table.Columns.FirstOrDefault(x => x.Action == DbAction.DropColumn);
            if (dropColumn == null)
                throw new DatabaseException("no drop column Attribute found");
            string dropSQl = "ALTER TABLE " + _table.Name + "  DROP COLUMN [" + dropColumn.Name + "]";
            return dropSQl;

        }
        public string RenameColumnSQL()
        {
            var renameColumn = _table.Columns.FirstOrDefault(x => x.Action == DbAction.RenameColumn);
            if (renameColumn == null)
                throw new DatabaseException("no rename column Attribute found");
            RenameColumnAttribute attribute = renameColumn.Tag as RenameColumnAttribute;
            // Both names come from the attribute's OldName and NewName, not from the column's
            // Name, and they are not bracketed.
            string renameSQl = $"ALTER TABLE {_table.Name} RENAME COLUMN {attribute?.OldName} TO {attribute?.NewName}";
            return renameSQl;

        }
        public string ChangeColumnDataType()
        {
            var changeType = _table.Columns.FirstOrDefault(x => x.Action == DbAction.ChangeType);
            if (changeType == null)
                throw new DatabaseException("no change datatype Attribute found");
            string changeColumnSQl = $"ALTER TABLE {_table.Name} ALTER COLUMN {"[" + changeType.Name + "]"} {DbTypeHelper.GetDbTypeString(changeType.Type)}";
            return changeColumnSQl;

        }
    }
}
