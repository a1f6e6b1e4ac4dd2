// Stand-in for the Xam.Plugins.Settings plug-in (Refractored): the settings store's interface.
namespace Refractored.Xam.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        bool AddOrUpdateValue<T>(string key, T value);
    }
}
