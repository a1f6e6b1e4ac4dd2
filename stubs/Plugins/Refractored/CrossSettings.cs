// Stand-in for the Xam.Plugins.Settings plug-in (Refractored): the entry point to the settings store.
using System;
using System.IO;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings
{
    public static class CrossSettings
    {
        static readonly object sync = new object();
        static SettingsImplementation current;

        /// <summary>
        /// The store kept in the file named by BRIREREL_SETTINGS, else ~/.brirerel/settings.json;
        /// a changed variable switches to that file.
        /// </summary>
        public static ISettings Current
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("BRIREREL_SETTINGS");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brirerel", "settings.json");
                lock (sync)
                {
                    if (current == null || current.FilePath != path)
                        current = new SettingsImplementation(path);
                    return current;
                }
            }
        }
    }
}
