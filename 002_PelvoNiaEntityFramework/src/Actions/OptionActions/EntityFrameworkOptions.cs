namespace PelvoNia.EntityFramework.Actions.OptionActions
{
    /// <summary>
    /// Settings stored by AddDbContext.
    /// </summary>
    public static class EntityFrameworkOptions
    {
        public static string? DatabaseConnectionString { get; set; }
        public static bool Appsetting { get; set; }
    }
}
