using System;
using System.IO;
using System.Text.Json;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    public class SettingsService
    {
        private const string SettingsFileName = "settings.json";
        private readonly string _settingsPath;
        
        public SettingsService()
        {
            // The same Data folder holds SplitDataManager's settings.json, so both classes read
            // and write one file.
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "Data");
            
            Directory.CreateDirectory(appDataPath);
            _settingsPath = Path.Combine(appDataPath, SettingsFileName);
        }
        
        public Settings LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    var json = File.ReadAllText(_settingsPath);
                    var settings = JsonSerializer.Deserialize<Settings>(json);
                    // A file containing the JSON literal null deserializes to null, so defaults
                    // are used instead.
                    return settings ?? new Settings();
                }
            }
            catch (Exception)
            {
                // Return default settings on error
            }
            
            // Missing, unreadable or malformed settings all give defaults rather than an error.
            return new Settings();
        }
        
        public void SaveSettings(Settings settings)
        {
            try
            {
                var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions 
                { 
                    WriteIndented = true 
                });
                File.WriteAllText(_settingsPath, json);
            }
            catch (Exception ex)
            {
                // Unlike loading, a failed save is reported to the caller.
                throw new InvalidOperationException($"Failed to save settings: {ex.Message}", ex);
            }
        }
    }
}
