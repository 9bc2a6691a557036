/*
 * Turns a list of entities into stored-procedure parameters named "@___Table_Column".
 * GetStringParameter walks the entities in order and, as a side effect, fills ExpressionNodes with
 * one name and value for each distinct parameter. The declaration text it returns is produced only
 * while ExecuteStore.IsExecuted is true. GetParameters runs the same walk just to get the nodes. A
 * name already taken by an earlier entity is skipped, so the first entity's value wins.
 */
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelvoNia.EntityFramework.Store
{
    internal class StoreParameters
    {
        private readonly IEnumerable<Object> _parameters;
        /// <summary>
        /// This list is empty until GetStringParameter has run.
        /// </summary>
        public readonly List<ExpressionNode> ExpressionNodes;

        public StoreParameters(IEnumerable<Object> parameters)
        {
            _parameters = parameters;
            ExpressionNodes = new List<ExpressionNode>();
        }

        public string GetStringParameter()
        {
            var builder = new StringBuilder();
            if (_parameters != null)
            {
                // The set is shared across all entities, so two Users entities that both yield
                // "@___Users_Name" produce one declaration and one node, both taken from the first
                // entity.
                HashSet<string> alreadyUseKeys = new HashSet<string>();
                foreach (var item in _parameters)
                {
                    var paraStr = generate(item, alreadyUseKeys);
                    if (!String.IsNullOrEmpty(paraStr))
                    {
                        builder.AppendLine(paraStr + ",");
                    }
                }
            }
            return builder.ToString().Trim().Trim(',');
        }

        public static IEnumerable<ExpressionNode> GetParameters(IEnumerable<Object> parameters)
        {
            var storeParameters = new StoreParameters(parameters);
            storeParameters.GetStringParameter();
            return storeParameters.ExpressionNodes;
        }

        private string generate(Object entity, HashSet<string> keys)
        {
            // entity must not be null; a null item throws here.
            var type = entity.GetType();
            var table = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Create);
            var sb = new StringBuilder();
            foreach (var column in table.Columns)
            {
                var node = new ExpressionNode();
                node.Type = column.PropertyInfo.PropertyType;

                // Image and File columns are bound as byte arrays, whatever the property type.
                if (column.Type == DbType.Image || column.Type == DbType.File)
                    node.Type = typeof(byte[]);


                // A Guid primary key with no value gets a fresh Guid, so the parameter never goes
                // in empty; e.g. an unset Id on table Users becomes "@___Users_Id" holding a new
                // Guid. An unset Guid foreign key goes in as NULL, so it links to no row.
                if ((column.KeyType == DbKeyType.PRIMARY && column.Type == DbType.Guid) && string.IsNullOrEmpty(column.Value?.ToString()))
                {
                    node.Name = "@___" + table.Name + "_" + column.Name;
                    node.Value = Guid.NewGuid();
                }
                else if ((column.KeyType == DbKeyType.FOREIGN && column.Type == DbType.Guid) && string.IsNullOrEmpty(column.Value?.ToString()))
                {
                    node.Name = "@___" + table.Name + "_" + column.Name;
                    node.Value = null;
                }
                else
                {
                    node.Name = "@___" + table.Name + "_" + column.Name;
                    node.Value = column.Value;
                }
                // The declaration and the node are added together, so the declared parameters stay
                // in step with the values sent.
                var key = keys.Where(x => x == node.Name).FirstOrDefault();
                if (key == null)
                {
                    if (ExecuteStore.IsExecuted)
                    {
                        var parameterType = DbTypeHelper.GetDbTypeString(column.Type);
                        // For a type with no namespace, the column type comes from
                        // Helper.GetDbTypeFromStore by table and column name, and NVARCHAR(max) is
                        // narrowed to NVARCHAR(450).
                        if (string.IsNullOrEmpty(type.Namespace))
                        {
                            parameterType = DbTypeHelper.GetDbTypeString(Helper.GetDbTypeFromStore(table.Name, column.Name));
                            parameterType = parameterType.Equals("NVARCHAR(max)") ? "NVARCHAR(450)" : parameterType;
                        }
                        sb.AppendLine(generate(table.Name, column.Name, parameterType) + ",");
                    }
                    ExpressionNodes.Add(node);
                    keys.Add(node.Name);
                }
            }
            return sb.ToString().Trim().Trim(',');
        }

        private string generate(string tableName, string parameterName, string parameterDataType)
        {
            // E.g. table Users, column Id and type INT give "@___Users_Id  INT". This name shape
            // matches the node names built in the other overload.
            return $"@___{ tableName}_{parameterName}  {parameterDataType}";
        }

    }
}
