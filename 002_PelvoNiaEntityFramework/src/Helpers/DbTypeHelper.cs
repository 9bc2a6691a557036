/*
 * Translates between CLR types, the DbType enum and SQL Server column type text. GetDbType turns a
 * CLR type into a DbType, and GetDbTypeString(DbType) turns that into the type text used in table
 * definitions. GetDbTypeString(Type) goes straight from a CLR type to the text. Both text methods
 * return an empty string for anything they do not map.
 */
namespace PelvoNia.EntityFramework.Helpers
{
    using System;

    class DbTypeHelper
    {
        /// <summary>
        /// There are three string sizes: String is NVARCHAR(max), FixedString NVARCHAR(450) and
        /// Index NVARCHAR(800). Binary, File and Image all share VARBINARY(max), so file and image
        /// columns differ from plain byte arrays only in the enum, not in the stored type. An enum
        /// value with no case returns "".
        /// </summary>
        public static string GetDbTypeString(DbType dbType)
        {
            string dataType = "";
            switch (dbType)
            {
                case DbType.String:
                    dataType = "NVARCHAR(max)";
                    break;
                case DbType.FixedString:
                    dataType = "NVARCHAR(450)";
                    break;
                case DbType.Index:
                    dataType = "NVARCHAR(800)";
                    break;
                case DbType.Char:
                    dataType = "NCHAR(1)";
                    break;
                case DbType.DateTime:
                    dataType = "DATETIME";
                    break;
                case DbType.Int:
                    dataType = "INT";
                    break;
                case DbType.Long:
                    dataType = "BIGINT";
                    break;
                case DbType.Cursor:
                    dataType = "CURSOR";
                    break;
                case DbType.Boolean:
                    dataType = "BIT";
                    break;
                case DbType.Binary:
                    dataType = "VARBINARY(max)";
                    break;
                // FLOAT is double precision, so it holds both double and float values. Both
                // overloads follow the same mapping.
                case DbType.Double:
                    dataType = "FLOAT";
                    break;
                case DbType.Float:
                    dataType = "FLOAT";
                    break;
                case DbType.Guid:
                    dataType = "UNIQUEIDENTIFIER";
                    break;
                case DbType.Money:
                    dataType = "MONEY";
                    break;
                case DbType.Short:
                    dataType = "SMALLINT";
                    break;
                case DbType.Table:
                    dataType = "TABLE";
                    break;
                case DbType.Xml:
                    dataType = "XML";
                    break;
                case DbType.Timespan:
                    dataType = "TIME";
                    break;
                case DbType.File:
                    dataType = "VARBINARY(max)";
                    break;
                case DbType.Image:
                    dataType = "VARBINARY(max)";
                    break;
            }
            return dataType;
        }

        /// <summary>
        /// Uses exact type equality, so nullable types such as int? or DateTime?, and enums, match
        /// no branch and return "". Unlike the DbType overload it never produces FixedString,
        /// Index, Cursor, Table, Xml, File or Image text, because no CLR type here maps to them.
        /// </summary>
        public static string GetDbTypeString(Type type)
        {
            string dataType = "";

            if (type == typeof(string))
            {
                dataType = "NVARCHAR(max)";
            }
            else if (type == typeof(char))
            {
                dataType = "NCHAR(1)";
            }
            else if (type == typeof(DateTime))
            {
                dataType = "DATETIME";
            }
            else if (type == typeof(int))
            {
                dataType = "INT";
            }
            else if (type == typeof(long))
            {
                dataType = "BIGINT";
            }
            else if (type == typeof(bool))
            {
                dataType = "BIT";
            }
            else if (type == typeof(byte[]))
            {
                dataType = "VARBINARY(max)";

            }
            else if (type == typeof(double))
            {
                dataType = "FLOAT";
            }
            else if (type == typeof(float))
            {
                dataType = "FLOAT";
            }
            else if (type == typeof(Guid))
            {
                dataType = "UNIQUEIDENTIFIER";
            }
            else if (type == typeof(decimal))
            {
                dataType = "MONEY";
            }
            else if (type == typeof(short))
            {
                dataType = "SMALLINT";
            }

            else if (type == typeof(TimeSpan))
            {
                dataType = "TIME";
            }


            return dataType;
        }


        /// <summary>
        /// this method gets the database type for the poperty type, This is meant to be use for primary property
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DbType GetDbType(Type type)
        {
            DbType dbType = DbType.String;
            // Matches on the type's ToString, which for these types is the full name; for example,
            // typeof(int) gives "System.Int32". A null type formats to "", and int? gives
            // "System.Nullable`1[System.Int32]"; both fall through to the String default.
            string item = $"{type}";
            switch (item)
            {
                case "System.String":
                    dbType = DbType.String;
                    break;
                case "System.Int32":
                    dbType = DbType.Int;
                    break;
                case "System.Int64":
                    dbType = DbType.Long;
                    break;
                case "System.Int16":
                    dbType = DbType.Short;
                    break;
                case "System.Char":
                    dbType = DbType.Char;
                    break;
                case "System.Single":
                    dbType = DbType.Float;
                    break;
                // Decimal maps to Money, which GetDbTypeString renders as MONEY.
                case "System.Decimal":
                    dbType = DbType.Money;
                    break;
                case "System.Double":
                    dbType = DbType.Double;
                    break;
                case "System.Boolean":
                    dbType = DbType.Boolean;
                    break;
                case "System.DateTime":
                    dbType = DbType.DateTime;
                    break;
                // The text "System.Byte[]" is what typeof(byte[]) formats to. It maps to Binary;
                // File and Image are set only through the Key attribute.
                case "System.Byte[]":
                    dbType = DbType.Binary;
                    break;
                case "System.TimeSpan":
                    dbType = DbType.Timespan;
                    break;
                case "System.Guid":
                    dbType = DbType.Guid;
                    break;
            }
            return dbType;
        }
    }


}
