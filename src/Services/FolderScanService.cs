using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Services;

/// <summary>
/// Result of folder scanning operation.
/// </summary>
public class FolderScanResult
{
    /// <summary>
    /// Total number of .avatar files found in the scanned folder.
    /// </summary>
    public int TotalFilesFound { get; set; }
    
    /// <summary>
    /// Number of new outfits imported.
    /// </summary>
    public int NewFilesImported { get; set; }
    
    /// <summary>
    /// Number of modified files found (existing files that were changed).
    /// </summary>
    public int ModifiedFilesUpdated { get; set; }
    
    /// <summary>
    /// Indicates if there were any changes (new or modified files).
    /// </summary>
    public bool HasChanges { get; set; }
    
    /// <summary>
    /// List of newly imported file paths.
    /// </summary>
    public List<string> ImportedFiles { get; set; } = new List<string>();
    
    /// <summary>
    /// List of file paths that were updated.
    /// </summary>
    public List<string> UpdatedFiles { get; set; } = new List<string>();
    
    /// <summary>
    /// List of skipped file paths.
    /// </summary>
    public List<string> SkippedFiles { get; set; } = new List<string>();
    
    /// <summary>
    /// List of newly imported outfit objects (for association with events).
    /// </summary>
    public List<Outfit> NewOutfits { get; set; } = new List<Outfit>();
}

/// <summary>
/// Service for scanning folders and automatically importing .avatar files.
/// </summary>
public class FolderScanService
{
    /// <summary>
    /// Scans a folder for .avatar files and automatically imports new ones and updates modified ones.
    /// </summary>
    /// <param name="folderPath">The folder path to scan.</param>
    /// <param name="existingOutfits">The collection of existing outfits to check against.</param>
    /// <param name="lastScanTime">The last scan time for detecting modifications (optional).</param>
    /// <returns>Result containing counts of total found, new imported, modified updated, and actual changes.</returns>
    public FolderScanResult ScanFolderForAvatarFiles(string folderPath, ObservableCollection<Outfit> existingOutfits, DateTime? lastScanTime = null)
    {
        var result = new FolderScanResult();

        // A missing or empty path returns an all-zero result with HasChanges false rather than an
        // error.
        if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            return result;

        try
        {
            // Get all .avatar files in the folder and subfolders, passing over subfolders that
            // cannot be read
            var avatarFiles = Directory.GetFiles(folderPath, "*.avatar", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 });
            result.TotalFilesFound = avatarFiles.Length;
            
            // Create a lookup for existing outfits by file path; of two whose paths differ only in
            // case, the first is kept
            var existingFiles = existingOutfits.DistinctBy(o => o.AvatarFilePath.ToLowerInvariant()).ToDictionary(o => o.AvatarFilePath.ToLowerInvariant(), o => o);

            foreach (var filePath in avatarFiles)
            {
                // Paths are compared lower-cased, so a file renamed only in case still matches its
                // outfit. The stored path keeps its original casing.
                var normalizedPath = filePath.ToLowerInvariant();
                
                // Get file info
                var fileInfo = new FileInfo(filePath);
                
                if (existingFiles.ContainsKey(normalizedPath))
                {
                    // File already exists - check if it was modified since last scan
                    var existingOutfit = existingFiles[normalizedPath];
                    
                    // Without lastScanTime every known file counts as skipped. With it, only
                    // DateAdded is refreshed and nothing else on the outfit changes.
                    if (lastScanTime.HasValue && fileInfo.LastWriteTime > lastScanTime.Value)
                    {
                        // Existing file was modified - update it
                        existingOutfit.DateAdded = fileInfo.LastWriteTime;
                        result.UpdatedFiles.Add(filePath);
                        result.ModifiedFilesUpdated++;
                        result.HasChanges = true;
                    }
                    else
                    {
                        // File exists but wasn't modified, skip it
                        result.SkippedFiles.Add(filePath);
                    }
                }
                else
                {
                    // New file - import it
                    var newOutfit = CreateOutfitFromFile(filePath);
                    if (newOutfit != null)
                    {
                        // Adds to the caller's collection as the loop runs, so an exception later
                        // in the loop leaves earlier imports in place. CollectionChanged is raised
                        // on the scanning thread.
                        existingOutfits.Add(newOutfit);
                        result.NewOutfits.Add(newOutfit); // Track new outfit for event association
                        result.ImportedFiles.Add(filePath);
                        result.NewFilesImported++;
                        result.HasChanges = true;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Silently fail for background scan
        }

        return result;
    }

    /// <summary>
    /// Creates an outfit from a .avatar file with default settings.
    /// </summary>
    /// <param name="filePath">The .avatar file path.</param>
    /// <returns>A new Outfit object or null if creation failed.</returns>
    private Outfit? CreateOutfitFromFile(string filePath)
    {
        try
        {
            // Get file name without extension
            string fileName = Path.GetFileNameWithoutExtension(filePath);

            // Resolve default category: try to read first category from DatabaseService
            string defaultCat = "Casual";

            // Stays null when no category is found, and CategoryName keeps the fallback text. The
            // Category enum below is Casual whatever category is found.
            Guid? defaultCatId = null;
            
            try
            {
                var dbService = new DatabaseService();
                // Task.Run moves the async call onto the thread pool before blocking on Result, so
                // its continuation does not need the calling thread. A new DatabaseService and
                // query run for every imported file.
                var firstCat = System.Threading.Tasks.Task.Run(async () => await dbService.GetFirstCategoryAsync()).Result;
                if (firstCat != null) 
                {
                    defaultCat = firstCat.Name;
                    defaultCatId = firstCat.Id;
                }
            }
            catch (Exception)
            {
                // ignore and keep defaultCat="Casual"
            }

            // Create new outfit with default category
            var outfit = new Outfit
            {
                Name = fileName,
                Category = OutfitCategory.Casual,
                CategoryName = defaultCat,
                CategoryId = defaultCatId,
                Tags = string.Empty,
                AvatarFilePath = filePath,
                ScreenshotBase64 = string.Empty,
                IsFavorite = false
            };

            return outfit;
        }
        catch (Exception)
        {
            // Error creating outfit from file, silently return null
            return null;
        }
    }
}
