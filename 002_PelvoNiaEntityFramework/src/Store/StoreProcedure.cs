/*
 * Wraps a recorded SQL body in a CREATE OR ALTER PROCEDURE whose parameters come from
 * StoreParameters, and returns that text along with the parameter values to send. The body runs
 * inside a transaction that is committed on success; the CATCH block rolls it back and raises the
 * error message again. Generate drains the body writer and disposes its own template writer, so an
 * instance produces its text only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelvoNia.EntityFramework.Engine;

namespace PelvoNia.EntityFramework.Store
{
    internal class StoreProcedure
    {
        private readonly StringWriter _body;
        private readonly string _storeName;
        private readonly StringWriter _templateWriter;
        private readonly StoreParameters _storeParameters;

        public StoreProcedure(string storeName, StringWriter body, IEnumerable<Object> parameters)
        {
            _body = body;
            _storeName = storeName;
            _templateWriter = new StringWriter();
            _storeParameters = new StoreParameters(parameters);
        }

        public static string Reader(StringWriter stringWriter)
        {
            // Taking the text and then clearing the builder drains the writer, so the next write
            // starts from empty.
            stringWriter.Flush();
            var sb = stringWriter.GetStringBuilder();
            var body = sb.ToString();
            sb.Clear();
            return body;
        }
        public (string commandText, IEnumerable<ExpressionNode> parameters) Generate()
        {
            string results = "";
            using (_templateWriter)
            {
                WriteProcedure();
                results = Reader(_templateWriter);
            }
           // ExpressionNodes is filled by GetStringParameter during WriteProcedure, so it is read
           // only after the text has been built.
           return (results, _storeParameters.ExpressionNodes);
        }

        public static bool CheckIfExist(string storeName, DbEngine dbEngine)
        {
            // Single quotes are doubled, so a name like my'proc is sent as my''proc inside the
            // literal. The call blocks until the count comes back.
            string sqlQuery = "SELECT COUNT(*) FROM sys.objects WHERE type='P' AND name='"+ storeName?.Replace("'", "''") + "'";
            var result = (int)dbEngine.ExcuteScalar(sqlQuery).Result;
            return result == 0 ?false: true;
        }

        private void WriteProcedure()
        {
            _templateWriter.WriteLine("CREATE OR ALTER PROCEDURE  " + _storeName);
            _templateWriter.WriteLine("(");
            _templateWriter.WriteLine(_storeParameters.GetStringParameter());
            _templateWriter.WriteLine(")");
            _templateWriter.WriteLine("");
            // WITH ENCRYPTION hides the procedure's text in the SQL Server catalog.
            _templateWriter.WriteLine("WITH ENCRYPTION ");
            _templateWriter.WriteLine("AS ");
            _templateWriter.WriteLine("BEGIN");
            _templateWriter.WriteLine(" SET NOCOUNT ON; ");

            _templateWriter.WriteLine("BEGIN TRY ");
            _templateWriter.WriteLine("BEGIN TRANSACTION; ");

            _templateWriter.WriteLine(Reader(_body));

            _templateWriter.WriteLine(" COMMIT TRANSACTION; ");
            _templateWriter.WriteLine(" END TRY");

            _templateWriter.WriteLine("BEGIN CATCH ");
            // XACT_STATE is non-zero for both committable and doomed transactions, so either kind
            // is rolled back before the error is raised again at severity 16.
            _templateWriter.WriteLine("IF XACT_STATE()<>0 ROLLBACK TRANSACTION; ");
            _templateWriter.WriteLine("DECLARE @Msg NVARCHAR(4000) = ERROR_MESSAGE(); ");
            _templateWriter.WriteLine("RAISERROR(@Msg,16,1); ");
            _templateWriter.WriteLine("END CATCH ");


            _templateWriter.WriteLine("END ");
        }
    }
}
