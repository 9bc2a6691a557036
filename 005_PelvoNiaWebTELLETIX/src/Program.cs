/*
 * Declares an entry point whose Main has an empty body.
 */
namespace PelvoNia.Web.TELLETIX
{
    public class Program
    {
        static void Main(string[] args)
        {

        }
    }
}
