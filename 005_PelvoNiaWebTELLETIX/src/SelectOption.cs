/*
 * Name and value pair, the value of any type, for a selectable option.
 */
namespace PelvoNia.Web.TELLETIX
{
    public class SelectOption
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
