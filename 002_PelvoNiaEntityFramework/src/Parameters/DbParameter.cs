/*
 * Turns entity columns, query columns and expression nodes into ADO.NET parameters on a DbCommand,
 * so that the placeholders in generated SQL get typed values. Each public SetParameter overload
 * creates parameters with the command's own CreateParameter and adds them to dbCommand.Parameters.
 * Parameter names must match the placeholders already in the command text. Column parameters are
 * named "@" plus the column name, the form that DbQuery's plain INSERT, UPDATE and DELETE text
 * uses. Strings that parse as a Guid can be sent as Guid-typed values.
 */
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.TableDesign;
using PelvoNia.Web.Security;
using System.Collections.Generic;
using System.Data.Common;

namespace PelvoNia.EntityFramework.Parameters
{
    public static class DbParameter
    {
        /// <summary>
        /// Maps a CLR type to a DbType by exact type match, so typeof(int?) or an enum type matches
        /// no branch and, like any unlisted type, falls back to String. Decimal maps to Currency,
        /// not Decimal.
        /// </summary>
        static System.Data.DbType GetDbType(Type type)
        {
            if (type == typeof(String))
                return System.Data.DbType.String;
            else if (type == typeof(double))
                return System.Data.DbType.Double;
            else if (type == typeof(Decimal))
                return System.Data.DbType.Currency;
            else if (type == typeof(Boolean))
                return System.Data.DbType.Boolean;
            else if (type == typeof(byte[]))
                return System.Data.DbType.Binary;
            else if (type == typeof(byte))
                return System.Data.DbType.Byte;
            else if (type == typeof(DateTime))
                return System.Data.DbType.DateTime;
            else if (type == typeof(int))
                return System.Data.DbType.Int32;
            else if (type == typeof(long))
                return System.Data.DbType.Int64;
            else if (type == typeof(Guid))
                return System.Data.DbType.Guid;
            else
                return System.Data.DbType.String;
        }

        /// <summary>
        /// Acts only on string values: the text is trimmed and sent as a System.Data Guid when it
        /// parses and the column is declared as the project's DbType.Guid. For example, a padded
        /// Guid string on a text column is still sent as trimmed text. Non-string values leave the
        /// parameter untouched.
        /// </summary>
        private static void SetObject(DbColumn dbColumn, System.Data.Common.DbParameter dbParameter)
        {

            var text = dbColumn.Value as string;
            if (text != null)
            {
                text = text.Trim();
                if (Guid.TryParse(text, out Guid guid) && dbColumn.Type == DbType.Guid)
                {
                    dbParameter.DbType = System.Data.DbType.Guid;
                    dbParameter.Value = guid;
                }
                else
                {
                    dbParameter.Value = text;
                }

            }
        }

        /// <summary>
        /// Adds one parameter per column. With IsForInsert, columns the database fills itself are
        /// left off the command entirely, and AUTOPRIMARY columns get a generated value.
        /// </summary>
        public static void SetParameter(DbCommand dbCommand, IEnumerable<DbColumn> dbColumns, bool IsForInsert = true)
        {
            foreach (var dbColumn in dbColumns)
            {
                var dbParameter = dbCommand.CreateParameter();
                dbParameter.ParameterName = "@" + dbColumn.Name;
                // With a known property type, null becomes DBNull.Value, the value ADO.NET sends
                // as SQL NULL. Without a type, the raw value, null included, is assigned
                // unchanged.
                if (dbColumn.PropertyType != null)
                {
                    // A duration takes its type from its TimeSpan value.
                    if (dbColumn.PropertyType != typeof(TimeSpan))
                        dbParameter.DbType = GetDbType(dbColumn.PropertyType);
                    dbParameter.Value = dbColumn.Value ?? DBNull.Value;
                }
                else
                {
                    dbParameter.Value = dbColumn.Value;
                }

                if (IsForInsert)
                {
                    // These columns skip Parameters.Add because the table fills them:
                    // IDENTITY(1,1), or DEFAULT (NEWSEQUENTIALID()) for Guid columns, as
                    // GenerateCreateTable emits.
                    if (dbColumn.KeyType == DbKeyType.IDENTITY || (dbColumn.KeyType== DbKeyType.PRIMARY && dbColumn.Type==DbType.Guid))
                    {
                        continue;
                    }
                    else if (dbColumn.KeyType == DbKeyType.AUTOPRIMARY)
                    {
                        int _randomNumber = int.Parse(RandomGenerator.GenerateNumber(2).ToString());
                        // The AUTOPRIMARY value sent is RandomGenerator.Tick, replacing whatever
                        // the entity held.
                        dbParameter.Value = RandomGenerator.Tick;
                    }
                }
                dbCommand.Parameters.Add(dbParameter);
            }
        }

        /// <summary>
        /// Adds parameters for the left, right and two additional columns, in that order. A null
        /// column adds nothing.
        /// </summary>
        public static void SetParameter(DbCommand dbCommand, QueryTable queryTable)
        {
            _setQueryParameter(dbCommand, queryTable.LeftColumn);
            _setQueryParameter(dbCommand, queryTable.RightColumn);
            _setQueryParameter(dbCommand, queryTable.AdditionalColumn1);
            _setQueryParameter(dbCommand, queryTable.AdditionalColumn2);
        }

        /// <summary>
        /// Only nodes whose name begins with "@" become parameters, and their name is used as is.
        /// </summary>
        public static void SetParameter(DbCommand dbCommand, IEnumerable<ExpressionNode> nodes)
        {
            try
            {
                foreach (var member in nodes)
                {
                    if (!string.IsNullOrEmpty(member.Name) && member.Name.StartsWith("@"))
                    {
                        var dbParameter = dbCommand.CreateParameter();
                        dbParameter.ParameterName = member.Name;
                        if (member.Type != null)
                        {
                            if (member.Type != typeof(TimeSpan))
                                dbParameter.DbType = GetDbType(member.Type);
                            dbParameter.Value = member.Value ?? DBNull.Value;
                        }
                        else
                        {
                            dbParameter.Value = member.Value;
                        }

                       

                        // Unlike SetObject, any trimmed string that parses as a Guid is retyped as
                        // Guid, whatever the node's declared type.
                        if (member?.Value is string)
                        {
                            var strValue = member.Value as string;
                            if (strValue != null)
                            {
                                strValue = strValue.Trim();
                                var isGuid = Guid.TryParse(strValue, out Guid guid);
                                if (isGuid)
                                {
                                    dbParameter.DbType = System.Data.DbType.Guid;
                                    dbParameter.Value = guid;
                                }
                                else
                                {
                                    dbParameter.Value = strValue;
                                }
                            }
                        }
                        else if(member?.Value is DateTime)
                        {

                            var value = member?.Value;
                            if (value is DateTime)
                            {
                                var time = (DateTime)value;
                                dbParameter.DbType = System.Data.DbType.DateTime;
                                // DateTime.MinValue, the value of default(DateTime), is replaced
                                // by the current local time.
                                dbParameter.Value = time==DateTime.MinValue ? DateTime.Now : time;
                            }
                        }
                        dbCommand.Parameters.Add(dbParameter);

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop and is written to the console without rethrowing.
                // Parameters already added stay on the command.
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// The raw value is assigned with no DBNull conversion and no DbType. Strings are then
        /// trimmed, and Guid-looking ones are retyped, as in the node overload.
        /// </summary>
        private static void _setQueryParameter(DbCommand dbCommand, QueryColumn queryColumn)
        {
            try
            {
                if (queryColumn != null)
                {
                    var dbParameter = dbCommand.CreateParameter();
                    dbParameter.ParameterName = "@" + queryColumn.Name;
                    dbParameter.Value = queryColumn.Value;


                    var text = queryColumn.Value as string;
                    if (text != null)
                    {
                        text = text.Trim();
                        var isGuid = Guid.TryParse(text, out Guid guid);
                        if (isGuid)
                        {
                            dbParameter.DbType = System.Data.DbType.Guid;
                            dbParameter.Value = guid;
                        }
                        else
                        {
                            dbParameter.Value = text;
                        }

                    }

                    dbCommand.Parameters.Add(dbParameter);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
