/*
 * Reads and writes the application's Settings object as indented JSON in settings.json, under the
 * user's roaming application-data folder. Loading never throws: a missing, unreadable or malformed
 * file yields a fresh Settings. Saving merges into what is already stored, so keys written by
 * other code survive. It wraps any write failure in InvalidOperationException.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    public class SettingsService
    {
        private const string SettingsFileName = "settings.json";
        private readonly string _settingsPath;
        
        public SettingsService()
        {
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "Data");
            
            // Created here so that later writes to the settings path do not fail for a missing
            // folder. CreateDirectory does nothing if the folder already exists.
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
                    // A file holding the JSON literal null deserializes to null, which is replaced
                    // by defaults.
                    return settings ?? new Settings();
                }
            }
            catch (Exception)
            {
                // Return default settings on error
            }
            
            return new Settings();
        }
        
        public void SaveSettings(Settings settings)
        {
            try
            {
                var node = JsonSerializer.SerializeToNode(settings)!.AsObject();
                // SplitDataManager keeps the last-used avatar and mode in this same file under keys
                // of its own, so keys the settings object lacks are carried over from the stored
                // file; an unreadable file is replaced, as before.
                try
                {
                    if (File.Exists(_settingsPath) && JsonNode.Parse(File.ReadAllText(_settingsPath)) is JsonObject stored)
                        foreach (var (key, value) in stored)
                            if (!node.ContainsKey(key)) node[key] = value?.DeepClone();
                }
                catch (JsonException) { }
                var json = node.ToJsonString(new JsonSerializerOptions 
                { 
                    WriteIndented = true 
                });
                File.WriteAllText(_settingsPath, json);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to save settings: {ex.Message}", ex);
            }
        }
    }
}
