using System.Dynamic;

namespace PelvoNia.Reflection
{
    /// <summary>
    /// Turns a dictionary into an ExpandoObject with one member per key.
    /// </summary>
    public static class ExpandoConverter
    {
        public static ExpandoObject ToExpandoobject(Dictionary<string, object> dictionary)
        {
            var expando = new ExpandoObject();
            var members = (IDictionary<string, object>)expando;
            foreach (var item in dictionary)
            {
                members[item.Key] = item.Value;
            }
            return expando;
        }
    }
}
