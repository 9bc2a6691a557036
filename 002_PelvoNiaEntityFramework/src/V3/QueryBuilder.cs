/*
 * Exposes one assembly-wide static CountQuery property that any internal code can read or replace.
 */
using PelvoNia.EntityFramework.Helpers;
using System.Data.SqlClient;
using PelvoNia.EntityFramework.V3.Query;

namespace PelvoNia.EntityFramework.V3
{
    internal static class QueryBuilder
    {
        internal static CountQuery CountQuery { get; set; }
    }
}
