// Stand-in for the Xam.Plugins.Settings plug-in (Refractored): values kept in one JSON file, written on each change.
using System.IO;
using Newtonsoft.Json.Linq;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings
{
    internal class SettingsImplementation : ISettings
    {
        readonly JObject values;

        public string FilePath { get; }

        public SettingsImplementation(string filePath)
        {
            FilePath = filePath;
            values = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (values)
                return values.TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (values)
            {
                // Any type JSON can hold is kept, while the plug-in throws for types beyond its
                // simple ones.
                var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (JToken.DeepEquals(values[key], token))
                    return false;
                values[key] = token;
                var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, values.ToString());
                return true;
            }
        }
    }
}
