/*
 * Reads and writes AppSettings as one JSON document with Newtonsoft.Json. LoadAsync replaces
 * Current outright, so any reference taken before a load keeps the old object. Callers change
 * Current and then call SaveAsync.
 */
using BrinoLia.UI.Interfaces;
using BrinoLia.UI.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace BrinoLia.UI.Services
{
    /// <summary>
    /// Keeps the settings as JSON in BrinoLia\settings.json in the user's local application data folder.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// The Create option makes the local application data folder if it is missing, but not the
        /// BrinoLia subfolder under it.
        /// </summary>
        private readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BrinoLia", "settings.json");

        public AppSettings Current { get; private set; } = new AppSettings();

        public async Task LoadAsync()
        {
            Current = File.Exists(path) ? JsonConvert.DeserializeObject<AppSettings>(await File.ReadAllTextAsync(path)) : new AppSettings();
        }

        public async Task SaveAsync()
        {
            // Needed because WriteAllTextAsync throws when the BrinoLia folder does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(Current));
        }
    }
}
