/*
 * Records database settings globally: AddDbContext copies a DatabaseOptions' connection string and
 * Appsetting flag into the static EntityFrameworkOptions shared by the process.
 */
using PelvoNia.EntityFramework.Actions.OptionActions;
using PelvoNia.EntityFramework.EntityBuilder;
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Store;
using PelvoNia.EntityFramework.TableDesign;




namespace PelvoNia.EntityFramework
{

    public static class EntityFramework
    {
        public static void AddDbContext(this DatabaseOptions database)
        {
            // A null, empty or whitespace connection string throws before anything is stored.
            if (string.IsNullOrWhiteSpace(database.ConnectionString)) throw new DatabaseException("connection string can not be null");
            EntityFrameworkOptions.DatabaseConnectionString = database.ConnectionString;
            EntityFrameworkOptions.Appsetting = database.IsAppsetting;
        }
     
    }
}
