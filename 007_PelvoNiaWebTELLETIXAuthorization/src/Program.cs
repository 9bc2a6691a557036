/*
 * Declares an empty entry point: Main ignores its arguments and returns at once.
 */
namespace PelvoNia.Web.TELLETIX.Authorization
{
    public class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
