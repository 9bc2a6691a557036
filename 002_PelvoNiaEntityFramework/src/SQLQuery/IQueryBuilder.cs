/*
 * Builds SELECT text by joining fixed keyword pieces with names from a QueryTable; nothing is
 * executed. Only the table name and the left column's name are read. The keyword fields carry
 * their own spaces, so the output holds doubled spaces that SQL ignores.
 */
using System.Linq.Expressions;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.TableDesign;

namespace PelvoNia.EntityFramework.SQLQuery
{
    public class IQueryBuilder
    {

        private readonly string SelectKeyword = "SELECT ";
        private readonly string FromKeyword = " FROM ";
        private readonly string DistinctKeyword = " DISTINCT ";
        private readonly string CountKeyword = " COUNT";
        private readonly QueryTable _queryTable;

        public IQueryBuilder(QueryTable queryTable)
        {
            _queryTable = queryTable;

        }

        public string DistinctSQL()
        {
            // E.g. LeftColumn City on table Users gives "SELECT  DISTINCT City FROM Users".
            return SelectKeyword + DistinctKeyword + _queryTable?.LeftColumn?.Name + FromKeyword + _queryTable?.Name;
        }
        public string CountDistimctSQL()
        {
            return SelectKeyword + CountKeyword + "(" + DistinctKeyword + _queryTable?.LeftColumn?.Name + ")" + FromKeyword + _queryTable?.Name;
        }
        public string CountSQL()
        {
            string sQL = "";
            // Without a left column, rows are counted with COUNT(*); with one, COUNT(column)
            // counts that column's non-null values. _queryTable must not be null here.
            if (_queryTable.LeftColumn == null)
            {
                sQL = SelectKeyword + CountKeyword + "(*)" + FromKeyword + _queryTable.Name;
            }
            else
            {
                sQL = SelectKeyword + CountKeyword + "(" + _queryTable.LeftColumn?.Name + ")" + FromKeyword + _queryTable?.Name;
            }
            return sQL;
        }
        public override string ToString()
        {
            return SelectKeyword + " * " + FromKeyword + " " + _queryTable.Name;
        }
    }
}
