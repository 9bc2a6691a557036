using System.Text.Json;

namespace PelvoNia.Web.Security.Extensions
{
    public static class JsonHelper
    {
        /// <summary>
        /// Serialises an object to JSON, with camel-cased property names when camelCase is true.
        /// </summary>
        public static string ObjectToString(object value, bool camelCase = false)
        {
            return JsonSerializer.Serialize(value, new JsonSerializerOptions { PropertyNamingPolicy = camelCase ? JsonNamingPolicy.CamelCase : null });
        }
    }
}
