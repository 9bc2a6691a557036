/*
 * Empty console entry point; Main returns at once without doing anything.
 */
namespace PelvoNia.Web.Extension
{
    public class Program
    {
        static void Main(string[] args)
        {

        }
    }
}
