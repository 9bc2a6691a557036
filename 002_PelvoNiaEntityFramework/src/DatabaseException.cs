/*
 * Error type the library throws for its own failures, carrying only a message.
 */
namespace PelvoNia.EntityFramework
{
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }
    }
}
