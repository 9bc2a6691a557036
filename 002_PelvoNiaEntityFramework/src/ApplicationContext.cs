/*
 * DbContext subclass that only passes its DatabaseOptions to the base constructor.
 */
namespace PelvoNia.EntityFramework
{
    public class ApplicationContext : DbContext
    {
        public ApplicationContext(DatabaseOptions dbContextOptions) : base(dbContextOptions)
        {
        }
    }
}
