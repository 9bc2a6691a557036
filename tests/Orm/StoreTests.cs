/*
 * Tests the store-procedure builder, which writes T-SQL text for an entity while
 * ExecuteStore.IsExecuted is true. Most tests build a Procedure or Function over a StringWriter
 * and search the written text. Write sets the static switch, runs the builder and clears the
 * switch in a finally block. Some checks translate a lambda body straight into a where clause
 * through ExpressionQuery. The last test creates functions on a SqlServerStandIn server and reads
 * StoreParameters by reflection.
 */
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.Store;
using Stubs.SqlServer;
using Xunit;
using StoreQuery = PelvoNia.EntityFramework.Store.ExpressionQuery;

namespace Backend.Tests.Orm.Store
{
    public class StItem
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int ItemId { get; set; }
        public string Name { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public DateTime When { get; set; }
        public bool Active { get; set; }
    }

    public class StLine
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int LineId { get; set; }
        /// <summary>
        /// A Guid-typed foreign key held in a string property; the last test leaves it unset.
        /// </summary>
        [Key(Name = KeyName.Foreign, Type = KeyType.Guid, ReferenceType = typeof(StItem))] public string ItemKey { get; set; }
    }

    public class StoreContext : DbContext
    {
        public StoreContext(DatabaseOptions options) : base(options) { }
        public DbSet<StItem> Items { get; set; }
    }

    /// <summary>ExecuteStore.IsExecuted is one static switch, so these tests run alone.</summary>
    [CollectionDefinition("StoreDsl", DisableParallelization = true)]
    public class StoreDslCollection { }

    [Collection("StoreDsl")]
    public class StoreTests
    {
        /// <summary>
        /// A static field read inside lambdas, so translation treats it as a runtime value, not a
        /// constant.
        /// </summary>
        static readonly DateTime Opening = new(2024, 1, 2);

        /// <summary>The text a procedure for StItem writes in creation mode.</summary>
        static string Write(Action<Procedure<StItem>> build)
        {
            var writer = new StringWriter();
            // The switch is always left false afterwards, whatever it was before.
            ExecuteStore.IsExecuted = true;
            try { build(new Procedure<StItem>(writer)); }
            finally { ExecuteStore.IsExecuted = false; }
            return writer.ToString();
        }

        [Fact]
        public void Values_AreWrittenAsSqlLiterals()
        {
            // The expected SET keeps @StItem_Name in front of the concatenation, so Set on Concat
            // appends to the variable. The "@" inside the quoted text stays literal.
            var sql = Write(p => p.Declare().Set(x => x.Name, StoreValue.Concat("@ noon", Declare.Variable<StItem>("Name")))
                .Set("note", null).Set(x => x.When, Opening).Set(x => x.Active, true));
            Assert.Contains("SET @StItem_Name =@StItem_Name +'@ noon' + @StItem_Name", sql);
            Assert.Contains("SET @note =NULL;", sql);
            // A DateTime is written as a quoted ISO value with milliseconds, a bool as 1, and a
            // null as NULL.
            Assert.Contains("SET @StItem_When ='2024-01-02T00:00:00.000';", sql);
            Assert.Contains("SET @StItem_Active =1;", sql);

            Expression<Func<StItem, bool>> opened = x => x.When > Opening;
            // Translated directly, the captured field becomes a parameter named after the entity
            // and the field.
            Assert.Contains("@___StItem__Runtime__Opening", StoreQuery.GetObjectFromExpressionNode("StItem", opened.Body, ExpressionUsedType.Declared).whereClause);
        }

        [Fact]
        public void Conditions_LikeTestTheCalledColumn()
        {
            string search = "pen";
            // Runs of spaces are collapsed so the checks do not depend on the writer's padding.
            var sql = Regex.Replace(Write(p => p.Declare().If(x => x.Name.Contains(search) && x.Qty > 2).Then(t => t.Break())
                .ElseIf(x => x.Qty > 2 && x.Name.StartsWith("pe")).Then(t => t.Break()).SetFromQuery(x => x.Name.EndsWith(search))), " +", " ");
            // Contains on a captured value is inlined as a case-insensitive UPPER LIKE '%pen%'.
            // StartsWith with a literal gives a plain 'pe%', and EndsWith in SetFromQuery tests
            // the table column with '%pen'.
            Assert.Contains("IF UPPER(@StItem_Name) LIKE UPPER('%pen%') AND @StItem_Qty > 2", sql);
            Assert.Contains("IF @StItem_Qty > 2 AND @StItem_Name LIKE 'pe%'", sql);
            Assert.Contains("FROM StItem WHERE StItem.Name LIKE '%pen';", sql);

            Expression<Func<StItem, bool>> found = x => x.Name.Contains(search) && x.Qty > 2;
            // Through ExpressionQuery the captured search becomes a parameter instead of an
            // inlined literal.
            Assert.StartsWith("UPPER(StItem.Name) LIKE UPPER(@___StItem__Runtime__Name) AND StItem.Qty>",
                StoreQuery.GetObjectFromExpressionNode("StItem", found.Body, ExpressionUsedType.Declared).whereClause);
        }

        [Fact]
        public void Blocks_DeclareOnce_AndKeepTheirBodies()
        {
            var sql = Write(p => p.Declare("note", "INT").Declare()
                .If(x => x.Qty > 2).Then(t => t.If(x => x.Qty > 5).Then(u => u.Declare().Break()))
                .WhileParameter(x => x.Qty > 0, w => w.Continue())
                .Set(ArithmeticOperations.Add<StItem>(x => x.Price, 5)));
            // The entity's variables are declared before the first IF.
            Assert.Contains("@StItem_Qty", sql.Substring(0, sql.IndexOf("IF")));
            // Exactly one piece follows "@StItem_Price MONEY", so the nested Declare does not
            // declare Price a second time.
            Assert.Single(sql.Split("@StItem_Price MONEY").Skip(1));
            Assert.Contains("CONTINUE", sql.Substring(sql.IndexOf("WHILE")));
            // Add writes a SET that adds 5 to the current Price variable.
            Assert.Contains("SET @StItem_Price =@StItem_Price +5;", sql);
        }

        [Fact]
        public void Functions_WrittenAsSqlServerTakesThem()
        {
            var writer = new StringWriter();
            var function = new Function<StItem>(writer);
            ExecuteStore.IsExecuted = true;
            try
            {
                function.Init().CreateTable(p => p.Query("SELECT * FROM StItem"), "StAll", typeof(StItem))
                    .CreateTable(p => p.Query("SELECT * FROM StItem WHERE Qty > @Least"), "StSome", new { Least = 0 }, typeof(StItem))
                    .GetScalar("StDouble", "twice", typeof(int), "@StItem_Qty");
            }
            finally { ExecuteStore.IsExecuted = false; }
            var sql = writer.ToString();
            Assert.Contains("RETURNS VARCHAR(11)", sql);
            // The table-valued functions after dbo.StAll are written without a BEGIN block.
            Assert.DoesNotContain("BEGIN", sql.Substring(sql.IndexOf("dbo.StAll")));
            // GetScalar assigns the result of calling dbo.StDouble with the given argument to
            // @twice.
            Assert.Contains("SET  @twice=dbo.StDouble(@StItem_Qty);", sql);
        }

        [Fact]
        public void Functions_AreSentOneByOne_AndUnsetForeignKeysStayEmpty()
        {
            using (var server = SqlServerStandIn.Start())
            using (var db = new StoreContext(new DatabaseOptions { ConnectionString = server.ConnectionString("OrmStore") }))
            {
                ExecuteStore.IsExecuted = true;
                try
                {
                    db.Items.Store.Function.CreateTable(p => p.Query("SELECT * FROM StItem"), "StAll", typeof(StItem))
                        .CreateScalar(p => p.Query("@Qty * 2"), "StDouble", typeof(int));
                    // With the switch on, ExecuteReader sends the written functions and returns
                    // null instead of rows. Both must then be listed in sys.objects as type FN.
                    Assert.Null(db.Items.Store.ExecuteReader());
                    Assert.Equal(new[] { "StAll", "StDouble" }, db.Database.ExecuteReaderToObject<string>("SELECT name FROM sys.objects WHERE type = 'FN' ORDER BY name"));
                }
                finally { ExecuteStore.IsExecuted = false; }
                // Drops pooled connections before the server is disposed.
                SqlConnection.ClearAllPools();
            }

            var parameters = typeof(ExecuteStore).Assembly.GetType("PelvoNia.EntityFramework.Store.StoreParameters")!.GetMethod("GetParameters")!;
            var nodes = (IEnumerable<ExpressionNode>)parameters.Invoke(null, new object[] { new List<object> { new StLine { LineId = 1 } } })!;
            // An unset string foreign key yields a parameter whose Value is null.
            Assert.Null(nodes.Single(n => n.Name == "@___StLine_ItemKey").Value);
        }
    }
}
