using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace PelvoNia.Configuration
{
    /// <summary>
    /// Where the JSON configuration file is read from.
    /// </summary>
    public class ConfigurationOption
    {
        public string ConfigurationPath { get; set; }
    }

    /// <summary>
    /// Values of a JSON configuration file addressed by dotted paths ("Cookies.Name"); a leading
    /// dot (".EmailOption") is allowed. Names match without regard to case.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// The value at the path as text (objects and arrays as JSON), or null when absent.
        /// </summary>
        string this[string path] { get; }

        /// <summary>
        /// The node at the path deserialised to T, or default(T) when absent.
        /// </summary>
        T Get<T>(string path);

        /// <summary>
        /// Sets the value at the path in memory, creating missing objects on the way; the file is
        /// not written.
        /// </summary>
        void Add(string path, object value);
    }

    /// <summary>
    /// Reads the file once, when built; a missing file gives an empty configuration.
    /// </summary>
    public class Configuration : IConfiguration
    {
        private static readonly JsonNodeOptions nodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        private static readonly JsonSerializerOptions serializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        private readonly object _lock = new object();
        private readonly JsonObject _root;

        public Configuration(ConfigurationOption option)
        {
            var path = option?.ConfigurationPath;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                _root = JsonNode.Parse(File.ReadAllText(path), nodeOptions,
                    new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject;
            }
            _root ??= new JsonObject(nodeOptions);
        }

        public string this[string path]
        {
            get
            {
                lock (_lock)
                {
                    var node = Find(path);
                    if (node == null) return null;
                    if (node is JsonValue value && value.TryGetValue(out string text)) return text;
                    return node.ToJsonString();
                }
            }
        }

        public T Get<T>(string path)
        {
            lock (_lock)
            {
                var node = Find(path);
                return node == null ? default : node.Deserialize<T>(serializerOptions);
            }
        }

        public void Add(string path, object value)
        {
            var names = Split(path);
            if (names.Length == 0) return;
            lock (_lock)
            {
                JsonObject current = _root;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    if (current[names[i]] is not JsonObject next)
                    {
                        next = new JsonObject(nodeOptions);
                        current[names[i]] = next;
                    }
                    current = next;
                }
                current[names[^1]] = JsonSerializer.SerializeToNode(value, serializerOptions);
            }
        }

        private JsonNode Find(string path)
        {
            JsonNode current = _root;
            foreach (var name in Split(path))
            {
                if (current is not JsonObject jsonObject || !jsonObject.TryGetPropertyValue(name, out current)) return null;
            }
            return current;
        }

        private static string[] Split(string path)
        {
            return (path ?? string.Empty).Split('.', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        }
    }
}
