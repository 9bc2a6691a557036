/*
 * Writes T-SQL DECLARE statements, each preceded by a "-- DECLARE" comment line: one variable from
 * a DataInfo, one with an initial value, or several in one statement.
 */
using PelvoNia.EntityFramework.Store.Models;
using System.Collections.Generic;
using System.Text;

namespace PelvoNia.EntityFramework.Store
{
    public class Declaration
    {
        /// <summary>
        /// eg. //DECLARE @bid INT=0
        /// </summary>
        public static string DeclareString(DataInfo dataInfo)
        {
            return $"-- DECLARE  {dataInfo.Name}\r\nDECLARE  @{dataInfo.Name} {dataInfo.Type};";
        }
        /// <summary>
        ///  eg. //DECLARE @bid INT=0
        /// </summary>
        public static string DeclareString(string name, string dataType, object value)
        {
            // value is interpolated as it is, so a string must be passed already quoted.
            return $"-- DECLARE  {name}\r\nDECLARE @{name} {dataType}={value};";
        }
        /// <summary>
        ///  eg. //DECLARE @bid INT
        /// </summary>
        public static string DeclareString(IEnumerable<DataInfo> dataInfos)
        {
            var start = "DECLARE  ";
            StringBuilder sb = new StringBuilder();
            foreach (var dataInfo in dataInfos)
            {
                // Unlike the single-variable form, no @ is added here; names are written as
                // DataInfo.Name holds them, and the final comma is trimmed.
                sb.Append($"{dataInfo.Name} {dataInfo.Type},");
            }
            var text = sb.ToString().Trim().Trim(',');
            return $"-- DECLARE  values\r\n{start}{text};";
        }
    }
}
