/*
 * Static helpers that build SQL Server SELECT text and fragments by string concatenation. Table
 * names, column names, operators and join words are inserted verbatim, so they must already be
 * valid SQL. Values are never embedded; each condition refers to a parameter named after its
 * column, such as @Age, which the caller binds before running the text. Some methods return whole
 * statements, while TakeQuery, WhereQuery, ContainsQuery, OrderQuery and GroupByQuery return
 * pieces to splice into a larger statement.
 */
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

namespace PelvoNia.EntityFramework.EntityBuilder
{
    internal class SelectQueryBuilder
    {

        /// <summary>
        /// AppendLine adds a trailing newline, so this result and the other StringBuilder-built
        /// statements end with one.
        /// </summary>
        public static string SelectAllSQL(string tableName)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"SELECT * FROM  {tableName}");
            return stringBuilder.ToString();

        }
        public static string FirstSqlQuery(string tableName, string column1, string column2, string operator1, string operator2, string joinCondition)
        {

            string sqlQuery = $"SELECT TOP 1 * FROM {tableName} WHERE {column1} {operator1} @{column1} {joinCondition} {column2} {operator2} @{column2}";

            return sqlQuery;
        }
        public static string FirstSqlQuery(string tableName, string column1, string operator1)
        {

            string sqlQuery = $"SELECT TOP 1 * FROM {tableName} WHERE {column1} {operator1} @{column1}";

            return sqlQuery;
        }
        /// <summary>
        /// With no WHERE or ORDER BY, the row returned is whichever the server produces first.
        /// </summary>
        public static string FirstSqlQuery(string tableName)
        {

            string sqlQuery = "SELECT TOP 1 * FROM " + tableName;

            return sqlQuery;
        }
        public static string RangeSqlQuery(string tableName,string column)
        {

            string sqlQuery = $"SELECT * FROM {tableName} WHERE {column} BETWEEN  @value1 AND @value2";
        
            return sqlQuery;
        }
        /// <summary>
        /// Builds the select list with its surrounding spaces: null or 0 gives " * " and 5 gives "
        /// TOP 5 * ". Other values, including negative ones, are inserted unchanged.
        /// </summary>
        public static string TakeQuery(int? number)
        {

            string sqlQuery = " ";
            if (number==null || number==0)
            {
                sqlQuery+= "* ";
            }else
            {
                sqlQuery += "TOP " + number + " * ";
            }
            
            return sqlQuery;
        }
        public static string WhereQuery(string column1, string @operator)
        {
            string query = column1 + " "+@operator+" @"+column1;
            return query;
        }
        public static string WhereQuery(string column1, string operator1,string column2, string operator2,string joinCondition)
        {
            string query = column1 + " " + operator1 + " @" + column1 + "  "+joinCondition+"  "+column2+" "+operator2+" @" + column2;
            return query;
        }
        public static string ContainsQuery(string column1,bool ignoreCase)
        {
            string query = column1+ "  LIKE   @" + column1;
            if (ignoreCase)
            {
                query = "UPPER(" + column1 + ")  LIKE  UPPER(@" + column1 + ")";
            }
            return query;
        }
        /// <summary>
        /// Two-column LIKE joined by joinCondition; with ignoreCase, every column and parameter is
        /// wrapped in UPPER.
        /// </summary>
        public static string ContainsQuery(string column1,string column2,string joinCondition ,bool ignoreCase)
        {
            string query = column1 + "  LIKE   @"+column1+"  "+joinCondition+" "+column2+ "  LIKE  @"+column2 ;
            if (ignoreCase)
            {
                query = "UPPER("+column1+")  LIKE UPPER(@"+column1+") "+joinCondition+"  UPPER("+column2+")  LIKE  UPPER(@"+column2+")";
            }
            return query;
        }
        /// <summary>
        /// Sorts descending unless orderType is given. orderType is inserted as is, so it must be
        /// ASC or DESC.
        /// </summary>
        public static string OrderQuery(string column, string orderType= "DESC")
        {
            string query = " ORDER BY  "+column+"  "+ orderType;
            return query;
        }
        public static string GroupByQuery(string column)
        {
            string query = " GROUP BY  " + column ;
            return query;
        }
        /// <summary>
        /// Joins the columns with commas: ("Users","Id","Name") gives "SELECT Id,Name  FROM
        /// Users". With no columns the list is empty.
        /// </summary>
        public static string BuildSelectByColumns(string tableName, params string[] columns)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string cols = BuildColumns(columns);
            sqlQuery.AppendLine($"SELECT {cols}  FROM  {tableName}");
            return sqlQuery.ToString();

        }
        /// <summary>
        /// columns is inserted as one already-joined string. A non-empty condition is prefixed with
        /// WHERE; null or empty adds no clause.
        /// </summary>
        public static string BuildDistinct(string tableName, string columns, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";
            string cols = BuildColumns(new[] { columns });

            sqlQuery.AppendLine($"SELECT  DISTINCT {columns} FROM {tableName} As DistincTTable  {_condition}");

            return sqlQuery.ToString();
        }
        /// <summary>
        /// "*" gives COUNT(*) with no alias. Any other column counts only that column's non-null
        /// values and adds AS TotalCount after the table name.
        /// </summary>
        public static string BuildCount(string tableName, string Column, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";
            if (Column == "*")
            {
                sqlQuery.AppendLine($"SELECT COUNT(*) FROM {tableName}  {_condition}");
            }
            else
            {
                sqlQuery.AppendLine($"SELECT COUNT({Column}) FROM {tableName} AS TotalCount  {_condition}");
            }

            return sqlQuery.ToString();
        }
        /// <summary>
        /// AVG, SUM, MIN and MAX follow BuildCount's condition handling, each with its own alias
        /// after the table name.
        /// </summary>
        public static string BuildAVG(string tableName, string Column, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";
            
            sqlQuery.AppendLine($"SELECT AVG({Column}) FROM {tableName} AS TotalAVG {_condition}");

            return sqlQuery.ToString();
        }
        public static string BuildSum(string tableName, string Column, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";

            sqlQuery.AppendLine($"SELECT SUM({Column}) FROM {tableName} AS TotalSum  {_condition}");

            return sqlQuery.ToString();
        }
        public static string BuildMin(string tableName, string Column, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";

            sqlQuery.AppendLine($"SELECT MIN({Column}) FROM {tableName} As TotalMin  {_condition}");

            return sqlQuery.ToString();
        }
        public static string BuildMax(string tableName, string Column, string condition = null)
        {
            StringBuilder sqlQuery = new StringBuilder();
            string _condition = !string.IsNullOrEmpty(condition) ? "WHERE " + condition : "";
      
            sqlQuery.AppendLine($"SELECT MAX({Column}) FROM {tableName}  As TotalMax  {_condition}");

            return sqlQuery.ToString();
        }

        public static string SelectQuery (string TableName,string ColumnName)
        {
            string query = "SELECT * FROM " + TableName + " WHERE " + ColumnName + " =@"+ ColumnName;
            return query;
        }
        /// <summary>
        /// Joins TableName to table2 on TableName.table1ForeignKey = table2.table2PrimaryKey. The
        /// select list comes from type's public properties, qualified by the type's Name rather
        /// than by either table name.
        /// </summary>
        public static string InnerJoinQuery(string TableName, string table2,
            Type type, string table1ForeignKey, string table2PrimaryKey)
        {
            string query = "SELECT " + GetPropertyNameFromType(type)+
                " FROM " + TableName+ 
                          " INNER JOIN " +table2+
                          " ON " + TableName+ "."+table1ForeignKey + "= " +table2+"."+
                          table2PrimaryKey;
            return query;
        }
        /// <summary>
        /// For a type Order with properties Id and Total this returns "Order.Id,Order.Total"; a
        /// type with no public properties yields an empty string.
        /// </summary>
        private static string GetPropertyNameFromType (Type type)
        {
            StringBuilder stringBuilder = new StringBuilder();
            PropertyInfo[] properties = type.GetProperties();

            bool isPKMaker = false;

            for (int i= 0; i < properties.Length; i++)
            {
                stringBuilder.Append(type.Name + "." + properties[i].Name + ",");
                if (!isPKMaker)
                {
                    var accesses = properties[i].GetAccessors();
                }

            }
            return stringBuilder.ToString().Trim().TrimEnd(',');
        }
        /// <summary>
        /// TrimEnd removes the last comma, and Trim drops whitespace only at the ends of the whole
        /// string.
        /// </summary>
        private static string BuildColumns(params string[] columns)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var item in columns)
            {
                stringBuilder.Append(item+",");
            }
            return stringBuilder.ToString().Trim().TrimEnd(',');
        }
    }
}
