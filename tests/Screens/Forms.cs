using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend.Tests.Screens
{
    internal static class Forms
    {
        /// <summary>
        /// Posts the fields as a form, as the screens' scripts do, and answers the JSON envelope.
        /// </summary>
        public static async Task<JsonElement> Post(this HttpClient client, string url, params (string Name, string Value)[] fields)
        {
            var response = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(x => new KeyValuePair<string, string>(x.Name, x.Value))));
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// The values of one property across the items of the envelope's data.
        /// </summary>
        public static IEnumerable<string> Each(this JsonElement response, string property)
        {
            return response.GetProperty("data").EnumerateArray().Select(x => x.GetProperty(property).GetString()).ToList();
        }
    }
}
