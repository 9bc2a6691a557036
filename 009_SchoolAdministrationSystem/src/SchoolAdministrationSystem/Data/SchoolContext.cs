using System.Collections.Concurrent;
using PelvoNia.EntityFramework;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Data
{
    /// <summary>
    /// The tables the screens read and write. Constructing it does not connect; Open creates the
    /// tables of a database on its first use.
    /// </summary>
    public class SchoolContext : DbContext
    {
        // Connection strings whose tables have been created by this process.
        private static readonly ConcurrentDictionary<string, bool> created = new ConcurrentDictionary<string, bool>();

        public SchoolContext(DatabaseOptions options) : base(options)
        {
        }

        public DbSet<ClassSubject> ClassSubjects { get; set; }
        public DbSet<SubjectCurr> SubjectCurrs { get; set; }
        public DbSet<Teacher> Teachers { get; set; }
        public DbSet<ClassCurr> ClassCurrs { get; set; }
        public DbSet<Admission> Admissions { get; set; }

        /// <summary>
        /// A context for one request; its engine holds one connection, so it is not shared.
        /// </summary>
        public static SchoolContext Open(DatabaseOptions options)
        {
            var context = new SchoolContext(options);
            if (!created.ContainsKey(options.ConnectionString ?? ""))
            {
                // CREATE TABLE runs only where the table does not exist yet.
                context.EnsureCreateTable();
                created[options.ConnectionString ?? ""] = true;
            }
            return context;
        }
    }
}
