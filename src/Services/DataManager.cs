using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using OutfitManager.Models;

namespace OutfitManager.Services;

/// <summary>
/// Handles saving and loading application data to/from JSON files.
/// </summary>
public class DataManager
{
    private const string DataFileName = "appdata.json";
    private readonly string _dataFilePath;

    /// <summary>
    /// Created up front so the later writes never fail for a missing folder. An existing folder is
    /// left as it is.
    /// </summary>
    public DataManager()
    {
        string appDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "3DXOutfitManager"
        );
        Directory.CreateDirectory(appDataPath);
        _dataFilePath = Path.Combine(appDataPath, DataFileName);
    }

    /// <summary>
    /// Loads application data from JSON file.
    /// </summary>
    public AppData LoadData()
    {
        // A read or parse failure is passed on to the caller rather than read as an empty AppData,
        // so a later save cannot replace the user's data with nothing.
        try
        {
            if (File.Exists(_dataFilePath))
            {
                string json = File.ReadAllText(_dataFilePath);
                // A file holding the JSON literal null deserializes to null and also falls back to
                // an empty AppData.
                return JsonSerializer.Deserialize<AppData>(json) ?? new AppData();
            }
        }
        catch (Exception)
        {
            throw;
        }
        return new AppData();
    }

    /// <summary>
    /// Saves application data to JSON file (overload for backward compatibility).
    /// </summary>
    public void SaveData(string baseOutfitDirectory, List<Avatar> avatars, List<Outfit> outfits, List<object> collections, List<Event> events)
    {
        try
        {
            AppData appData = new AppData
            {
                BaseOutfitDirectory = baseOutfitDirectory,
                Avatars = avatars,
                Outfits = outfits,
                Collections = collections,
                Events = events
            };

            string json = JsonSerializer.Serialize(appData, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            // Overwrites the whole file. A failed write is passed on to the caller.
            File.WriteAllText(_dataFilePath, json);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Saves application data to JSON file.
    /// </summary>
    public void SaveData(AppData appData)
    {
        try
        {
            string json = JsonSerializer.Serialize(appData, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(_dataFilePath, json);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
