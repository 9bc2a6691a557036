/*
 * Wraps a database engine and fills each generic-typed property of a derived context with an
 * entity set. Every set is built over the same engine, SQL StringWriter, parameter list and
 * function writer, so what the sets write gathers in shared buffers. SaveChanges turns that
 * gathered text and those parameters into a stored procedure named after a frame up the call
 * stack, runs it, and empties the parameter list. Other helpers create or drop a database by name,
 * and create a table plus its index constraint for each set's entity type.
 */
using PelvoNia.EntityFramework.Engine;
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Query;
using PelvoNia.EntityFramework.Store;
using System.IO;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class DbContext : IDisposable
    {
        /// <summary>
        /// Handed to every entity set at construction; SwitchEngine replaces it.
        /// </summary>
        private DbEngine _engine;
        /// <summary>
        /// The one parameter list and SQL writer that every set shares; SaveChanges reads both and
        /// clears the list afterwards.
        /// </summary>
        internal List<object>? _parameters;
        internal StringWriter? _writer;
        internal StringWriter _function;
        /// <summary>
        /// Returns the current engine, which after SwitchEngine is the new one.
        /// </summary>
        public DbEngine Database
        {
            get
            {
                return _engine;
            }
        }

        public DbContext(DatabaseOptions options)
        {
            _engine = new DbEngine(options);
            // Created once here and kept for the context's lifetime, so every set points at the
            // same buffers.
            _parameters = new List<object>();
            _writer = new StringWriter();
            _function = new StringWriter();
            // Must run last, because the sets are constructed from the engine and buffers assigned
            // above.
            InitializeEntitySetsProperties();
        }

        public void CreatDatabase(string databaseName)
        {
            // Closing brackets are doubled so the name stays one bracketed identifier, e.g. a]b
            // becomes [a]]b]. Wait blocks until the statement finishes.
            _engine.ExcuteScalar("CREATE DATABASE [" + databaseName.Replace("]", "]]") + "]").Wait();
        }

        public void DeleteDatabase(string databaseName)
        {
            // Quoted and awaited the same way as in CreatDatabase.
            _engine.ExcuteScalar("DROP DATABASE [" + databaseName.Replace("]", "]]") + "]").Wait();
        }

        public void SwitchEngine(string newDatabaseName)
        {
            // The string the engine was built from: an opened connection no longer holds the password.
            var connection = _engine._connectionString ?? _engine._connection?.ConnectionString;
            // With no connection string available, the context keeps its current engine and sets.
            if (!string.IsNullOrEmpty(connection))
            {
                var newconnection = new System.Data.SqlClient.SqlConnectionStringBuilder(connection) { InitialCatalog = newDatabaseName };
                // Only the connection string carries over; timeout, pool sizes and the other
                // options take the DatabaseOptions defaults.
                _engine = new DbEngine(new DatabaseOptions { ConnectionString = newconnection.ConnectionString });
                // The sets hold the engine they were built with, so they are built again on the new one.
                InitializeEntitySetsProperties();
            }
        }

        /// <summary>
        /// NoInlining keeps this method in its own frame, so GetCallingAssembly reports the real
        /// caller. A call with no arguments binds to the parameterless overload instead, so this
        /// one runs only when an argument is passed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool EnsureCreateTable(Assembly? assemblyInheritDatabaseContext = null)
        {
            bool done = false;
            // With no assembly given, the caller's assembly is scanned.
            if (assemblyInheritDatabaseContext == null)
            {
                assemblyInheritDatabaseContext = Assembly.GetCallingAssembly();
            }
            // Uses the first type assignable to DbContext, in GetTypes order, and returns false
            // when the assembly has none.
            var dbContextTypes = assemblyInheritDatabaseContext.GetTypes().FirstOrDefault(x => typeof(DbContext).IsAssignableFrom(x));
            if (dbContextTypes != null)
            {
                CreateTables(dbContextTypes);
                done = true;
            }
            return done;
        }

        /// <summary>
        /// GetType never returns null, so this returns true unless CreateTables throws.
        /// </summary>
        public bool EnsureCreateTable()
        {
            bool done = false;
            var dbContextTypes = this.GetType();
            if (dbContextTypes != null)
            {
                CreateTables(dbContextTypes);
                done = true;
            }
            return done;
        }

        /// <summary>
        /// The procedure name comes from the calling frame, for example Orders_Save.
        /// </summary>
        public async Task SaveChanges()
        {
            // Nothing is sent unless ExecuteStore.IsExecuted is set.
            if (ExecuteStore.IsExecuted)
            {
                var stackTrace = new System.Diagnostics.StackTrace();
                // Frame 0 is this method, so frame 3 is three calls above it. When the stack is
                // shallower, GetFrame returns null and nothing runs.
                var caller = stackTrace.GetFrame(3)?.GetMethod();
                if (caller != null)
                {
                    //caller type name and method name give the store name
                    string? storeName = caller.DeclaringType.Name + "_" + caller.Name;
                    StoreProcedure storeProcedure = new StoreProcedure(storeName, _writer, _parameters);
                    var stored = storeProcedure.Generate();
                    // If this throws, the parameter list is not cleared.
                    await _engine.ExecuteNoQuery(stored.commandText, stored.parameters);
                    _writer.Flush();
                    _parameters.Clear(); //clear the paramaters after usage to avoid memoryLeaks
                }
            }
        }

        public async Task SaveChangesAsync()
        {
            if (ExecuteStore.IsExecuted)
            {
                // Named after the caller, as in SaveChanges.
                var caller = new System.Diagnostics.StackTrace().GetFrame(3)?.GetMethod();
                // Unlike SaveChanges, a missing frame does not stop execution: both parts are then
                // null and the name is just "_".
                StoreProcedure storeProcedure = new StoreProcedure(caller?.DeclaringType?.Name + "_" + caller?.Name, _writer, _parameters);
                var stored = storeProcedure.Generate();
                await _engine.ExecuteNoQuery(stored.commandText, stored.parameters);
                _writer.Flush();
                _parameters.Clear(); //clear the paramaters after usage to avoid memoryLeaks
            }
        }

        internal bool InitializeEntitySetsProperties()
        {
            var type = GetType();
            // Every public property of a generic type is treated as an entity set, whatever its
            // generic argument.
            var properties = type.GetProperties().Where(x => x.PropertyType.IsGenericType);
            object? sets;
            if (properties.Any())
            {
                foreach (PropertyInfo? property in properties)
                {
                    // Built through a non-public constructor taking the engine, SQL writer,
                    // parameter list and function writer in that order. All sets therefore share
                    // these same objects.
                    sets = Activator.CreateInstance(property.PropertyType, BindingFlags.Instance | BindingFlags.NonPublic, binder: null, new object?[] { _engine, _writer, _parameters, _function }, culture: null);
                    if (sets != null)
                    {
                        property.SetValue(this, sets);
                    }
                }
            }
            return true;
        }

        internal void CreateTables(Type type)
        {
            try
            {
                var properties = type.GetProperties().Where(x => x.PropertyType.IsGenericType);
                if (properties.Any())
                {
                    foreach (var property in properties)
                    {
                        // A throwaway set is built only to read its non-public Entity property,
                        // whose type is the entity to create a table for.
                        object? sets = Activator.CreateInstance(property.PropertyType, BindingFlags.Instance | BindingFlags.NonPublic, binder: null, new object?[] { _engine, _writer, _parameters, _function }, culture: null);
                        if (sets != null)
                        {
                            var instance = sets.GetType();
                            var entityProperty = instance.GetProperty("Entity", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (entityProperty != null)
                            {
                                // Activator.CreateInstance needs a public parameterless
                                // constructor on the entity type.
                                var entityInstance = Activator.CreateInstance(entityProperty.PropertyType);
                                if (entityInstance != null)
                                {
                                    // Switch with SwitchType.Create turns a fresh entity instance
                                    // into the DbTable that DbQuery builds the table statement
                                    // from.
                                    DbTable DbEntityTable = EntityConnection.EntityConnection.Switch(entityProperty.PropertyType, Activator.CreateInstance(entityProperty.PropertyType), SwitchType.Create);
                                    DbQuery query = new DbQuery(DbEntityTable);
                                    string sql = query.CreateTableSQL(true);

                                    // The table is created before its index key statement, which
                                    // refers to it. An empty constraint string means no index
                                    // statement runs.
                                    _engine.ExcuteScalar(sql).Wait();
                                    string constraint = query.CreateIndexKey();
                                    if (!string.IsNullOrEmpty(constraint))
                                    {
                                        _engine.ExcuteScalar(constraint).Wait();
                                    }
                                }
                                else
                                {
                                    throw new DatabaseException("The " + entityProperty.PropertyType.Name + " object must be parameterless ");
                                }
                            }
                        }
                    }

                }
            }
            catch
            {

                // Errors propagate with their stack trace, so the first failing table stops the
                // rest while tables already created stay.
                throw;
            }
        }

        /// <summary>
        /// Only the SQL writer is disposed; the engine and function writer are left as they are.
        /// </summary>
        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
