/*
 * Gives the rest of the program asynchronous create, read, update and delete access to one SQLite
 * file through Entity Framework Core, covering avatars, outfits, rooms, events, recurring event
 * templates, settings, version links and categories. The constructor fixes the file location and
 * builds one options object that every method reuses. Each method then opens its own short-lived
 * context, does one unit of work and disposes it in a finally block, so no change tracking
 * survives between calls and every returned entity is detached. Updates therefore rely on EF's
 * Update or on copying fields onto a freshly loaded row. Category deletion also writes to a side
 * table through a raw SQLite connection.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using OutfitManager.Models;
using OutfitManager.Data;
using Microsoft.Data.Sqlite;

namespace OutfitManager.Services
{
    /// <summary>
    /// Holds no context between calls; every method builds a fresh one from the shared options, so
    /// an entity loaded by one method is unknown to the context of the next.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Full path of the database file; in this class it is only read in the constructor to
        /// build the connection string, while DeleteCategoryAsync computes the same path again on
        /// its own, so both must change together.
        /// </summary>
        private readonly string _databasePath;
        /// <summary>
        /// Immutable options shared by every method; each new OutfitManagerDbContext is built from
        /// them, so all calls use the same file.
        /// </summary>
        private readonly DbContextOptions<OutfitManagerDbContext> _options;

        public DatabaseService()
        {
            // The folder lives under the per-user application data folder, giving each user
            // account its own database.
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager", "Data");

            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists, so constructing the service repeatedly causes no error.
            Directory.CreateDirectory(appDataPath);
            _databasePath = Path.Combine(appDataPath, "outfitmanager.db");

            var optionsBuilder = new DbContextOptionsBuilder<OutfitManagerDbContext>();
            // No connection is opened here, only options are built; SQLite creates the file on
            // first open when it is absent.
            _options = optionsBuilder.UseSqlite($"Data Source={_databasePath}").Options;
        }

        /// <summary>
        /// Must run before any other method. EnsureCreatedAsync creates every table only when the
        /// database has none yet, so it runs first; the migration tool then adds the columns an
        /// older database lacks and seeds the default categories.
        /// </summary>
        public async Task EnsureDatabaseCreatedAsync()
        {
            try
            {
                DebugLogger.LogInfo("=== EnsureDatabaseCreatedAsync CALLED ===");

                // The using block disposes this context before the migration tool runs, and the
                // tool receives only the options, so it cannot reuse this context.
                using (var context = new OutfitManagerDbContext(_options))
                {
                    await context.Database.EnsureCreatedAsync();
                }

                DebugLogger.LogInfo("Database ensured. Running migration...");

                // Run migration TOOL once on startup
                DatabaseMigrationTool.RunMigration(_options);

                DebugLogger.LogInfo("=== EnsureDatabaseCreatedAsync COMPLETED ===");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError($"=== EnsureDatabaseCreatedAsync ERROR: {ex.Message} ===");
                // throw; rethrows the same exception object with its original stack trace after
                // logging, so the caller still sees the startup failure.
                throw;
            }
        }

        public async Task<List<Avatar>> GetAvatarsAsync()
        {
            // Include fills each avatar's Outfits in the same query; because the context is
            // disposed before returning, the avatars leave detached with their collections already
            // loaded.
            var context = new OutfitManagerDbContext(_options);

            try
            {
                var avatars = await context.Avatars
                    .Include(a => a.Outfits)  // Load related outfits automatically
                    .ToListAsync();

                DebugLogger.LogInfo($"GetAvatarsAsync: Loaded {avatars.Count} avatars with Include");
                foreach (var avatar in avatars)
                {
                    // ?. and ?? 0 guard against a null Outfits collection, logging 0 in that case.
                    DebugLogger.LogInfo($"  Avatar '{avatar.Name}': {avatar.Outfits?.Count ?? 0} outfits via Include");
                }
                return avatars;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Returns null when no avatar has this id; unlike a plain FindAsync, Include means the
        /// outfits come back with the avatar.
        /// </summary>
        public async Task<Avatar?> GetAvatarAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);

            try
            {
                return await context.Avatars
                    .Include(a => a.Outfits)
                    .FirstOrDefaultAsync(a => a.Id == id);
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Add marks the avatar and every entity reachable from it as Added, so outfits already in
        /// its collection are inserted in the same save.
        /// </summary>
        public async Task AddAvatarAsync(Avatar avatar)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                context.Avatars.Add(avatar);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task UpdateAvatarAsync(Avatar avatar)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Update attaches the detached avatar and its reachable graph; entities with a set
                // key are marked Modified, so every column is written rather than only the changed
                // ones.
                context.Avatars.Update(avatar);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteAvatarAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // FindAsync returns null for an unknown id, and then nothing is saved, so deleting
                // a missing avatar is a silent no-op.
                var avatar = await context.Avatars.FindAsync(id);
                if (avatar != null)
                {
                    context.Avatars.Remove(avatar);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Outfit>> GetOutfitsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // No Include and no ordering, so outfits come back without related data in
                // whatever order SQLite returns them.
                return await context.Outfits.ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Outfit?> GetOutfitAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // FindAsync looks in the context's tracked entities first, but this context is
                // new, so it always queries the database.
                return await context.Outfits.FindAsync(id);
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddOutfitAsync(Outfit outfit)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                context.Outfits.Add(outfit);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddOutfitForAvatarAsync(Guid avatarId, Outfit outfit)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Setting the value by name through the entry works for any property EF has in its
                // model, whether or not Outfit exposes it as a CLR property; the entry is still
                // detached here, and the Add below keeps the value, so the insert carries this
                // avatar id.
                context.Entry(outfit).Property("AvatarId").CurrentValue = avatarId;
                context.Outfits.Add(outfit);

                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task UpdateOutfitAsync(Outfit outfit)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Same pattern as UpdateAvatarAsync: the whole outfit is attached and written as
                // modified.
                context.Outfits.Update(outfit);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteOutfitAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                var outfit = await context.Outfits.FindAsync(id);
                if (outfit != null)
                {
                    context.Outfits.Remove(outfit);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Room>> GetRoomsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Unordered, unlike GetRoomsWithoutScreenshotsAsync, which sorts by Name.
                return await context.Rooms.ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Room?> GetRoomAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Returns null for an unknown id.
                return await context.Rooms.FindAsync(id);
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddRoomAsync(Room room)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Related entities reachable from the room are inserted with it.
                context.Rooms.Add(room);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task UpdateRoomAsync(Room room)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Every column of the room is written, not only changed ones.
                context.Rooms.Update(room);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteRoomAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // A missing id leads to no save and no error.
                var room = await context.Rooms.FindAsync(id);
                if (room != null)
                {
                    context.Rooms.Remove(room);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Event>> GetEventsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                DebugLogger.LogInfo("DB:GetEventsAsync - loading events");
                // Events are loaded without filtering, so templates and their instances are both
                // included.
                var events = await context.Events.ToListAsync();
                foreach (var ev in events)
                {
                    // If an event has a StartTime, treat it as a timed event.
                    if (ev.StartTime.HasValue && ev.IsAllDay)
                    {
                        // The correction is made only on the returned objects and never saved, so
                        // the stored row keeps IsAllDay true. Only StartTime is checked here,
                        // while AddEventAsync and UpdateEventAsync also look at EndTime. Example:
                        // StartTime 09:00 with IsAllDay true comes back false.
                        ev.IsAllDay = false;
                    }
                }
                return events;
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Event?> GetEventAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                return await context.Events.FindAsync(id);
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddEventAsync(Event eventItem)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Only set IsAllDay=true for events without a start/end time
                if (eventItem.StartTime.HasValue || eventItem.EndTime.HasValue)
                {
                    eventItem.IsAllDay = false;
                }
                else
                {
                    // Reached only when both times are null, so the caller's IsAllDay value is
                    // always overwritten: StartTime null with EndTime 17:00 gives false, and both
                    // null gives true.
                    eventItem.IsAllDay = true;
                }

                context.Events.Add(eventItem);
                try
                {
                    // The count covers every row inserted, including related entities added with
                    // the event.
                    var rows = await context.SaveChangesAsync();
                    DebugLogger.LogInfo($"DB:AddEventAsync - saved {rows} row(s)");

                    // Verify presence by reloading the inserted event to confirm persistence
                    var saved = await context.Events.AsNoTracking().FirstOrDefaultAsync(e => e.Id == eventItem.Id);
                    // AsNoTracking makes the query build a new object from the stored row instead
                    // of returning the tracked eventItem, so the logged IsAllDay is what the
                    // database holds; a null result is simply not logged.
                    if (saved != null)
                    {
                        DebugLogger.LogInfo($"DB:AddEventAsync - verified {saved.Id} IsAllDay={saved.IsAllDay}");
                    }
                }
                catch (Exception saveEx)
                {
                    DebugLogger.LogError($"Error saving event: {saveEx.Message}");
                    if (saveEx.InnerException != null)
                    {
                        DebugLogger.LogError($"Inner exception: {saveEx.InnerException.Message}");
                    }
                    // The message prefers the inner exception's text when present, and the
                    // original exception stays as InnerException for callers that need the full
                    // chain.
                    throw new Exception($"Database error: {saveEx.InnerException?.Message ?? saveEx.Message}", saveEx);
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task UpdateEventAsync(Event eventItem)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Same rule as in AddEventAsync, so stored events keep IsAllDay consistent with
                // their times after editing too.
                if (eventItem.StartTime.HasValue || eventItem.EndTime.HasValue)
                {
                    eventItem.IsAllDay = false;
                }
                else
                {
                    eventItem.IsAllDay = true;
                }

                // Update writes every column of the event; save errors here propagate unchanged,
                // unlike AddEventAsync, which wraps them.
                context.Events.Update(eventItem);
                var rows = await context.SaveChangesAsync();
                DebugLogger.LogInfo($"DB:UpdateEventAsync - saved {rows} row(s)");

                // Optional: verify
                var saved = await context.Events.AsNoTracking().FirstOrDefaultAsync(e => e.Id == eventItem.Id);
                // The AsNoTracking reload reads the stored values back, as in AddEventAsync, and
                // only logs them.
                if (saved != null)
                {
                    DebugLogger.LogInfo($"DB:UpdateEventAsync - verified {saved.Id} IsAllDay={saved.IsAllDay}");
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteEventAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Removes just this row; this method does not itself delete events whose
                // ParentRecurringEventId points at it, which DeleteRecurringTemplateAsync does
                // explicitly.
                var eventItem = await context.Events.FindAsync(id);
                if (eventItem != null)
                {
                    context.Events.Remove(eventItem);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        // ==================== RECURRING EVENTS ====================

        public async Task<List<Event>> GetRecurringTemplatesAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Templates are picked by their IsTemplate flag alone, with no ordering.
                return await context.Events
                    .Where(e => e.IsTemplate)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Event>> GetInstancesForTemplateAsync(Guid templateId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Matches on the parent link only, so an empty list means the template has no
                // stored instances or the id is unknown.
                return await context.Events
                    .Where(e => e.ParentRecurringEventId == templateId)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteRecurringTemplateAsync(Guid templateId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // First delete all instances of this recurring event
                var instances = await context.Events
                    .Where(e => e.ParentRecurringEventId == templateId)
                    .ToListAsync();
                // RemoveRange only marks the instances; nothing is deleted until the single save
                // at the end.
                context.Events.RemoveRange(instances);

                // Then delete the template itself
                var template = await context.Events.FindAsync(templateId);
                // When the template id is unknown, the instances queued above are still deleted at
                // the save.
                if (template != null)
                {
                    context.Events.Remove(template);
                }

                // One SaveChanges sends all deletions in EF's default transaction, so instances
                // and template are removed together or not at all.
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Settings?> GetSettingsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // No ordering is applied, so with several rows whichever SQLite returns first is
                // used; null when the table is empty, so callers must supply defaults.
                return await context.Settings.FirstOrDefaultAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task UpdateSettingsAsync(Settings settings)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Replacement is delete-then-insert in one save rather than copying fields; with
                // an empty table it is a plain insert, and only the first row found is removed.
                var existing = await context.Settings.FirstOrDefaultAsync();
                if (existing != null)
                {
                    context.Settings.Remove(existing);
                }
                context.Settings.Add(settings);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        // ==================== OUTFIT VERSION METHODS ====================

        public async Task<List<OutfitVersion>> GetOutfitVersionsAsync(Guid mainOutfitId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Ascending VersionIndex fixes the display order; an unknown main id gives an
                // empty list.
                return await context.OutfitVersions
                    .Where(v => v.MainOutfitId == mainOutfitId)
                    .OrderBy(v => v.VersionIndex)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddOutfitVersionAsync(OutfitVersion version)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // The link row is inserted as given; VersionIndex is not computed here, so the
                // caller sets it.
                context.OutfitVersions.Add(version);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task RemoveOutfitVersionAsync(Guid versionId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // versionId is the OutfitVersion's own key, not an outfit id; a missing key leads
                // to no save.
                var version = await context.OutfitVersions.FindAsync(versionId);
                if (version != null)
                {
                    context.OutfitVersions.Remove(version);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        // Get version outfit IDs only (for avatars)
        public async Task<List<Guid>> GetVersionOutfitIdsAsync(Guid mainOutfitId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Projects only VersionOutfitId, in the same VersionIndex order as
                // GetOutfitVersionsAsync, so the outfits themselves are not loaded.
                return await context.OutfitVersions
                    .Where(v => v.MainOutfitId == mainOutfitId)
                    .OrderBy(v => v.VersionIndex)
                    .Select(v => v.VersionOutfitId)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteOutfitVersionAsync(Guid versionId)
        {
            // Delegates, so both method names behave the same.
            await RemoveOutfitVersionAsync(versionId);
        }

        // ==================== ROOM VERSION METHODS ====================

        public async Task<List<RoomVersion>> GetRoomVersionsAsync(Guid mainRoomId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Ascending VersionIndex, mirroring GetOutfitVersionsAsync for rooms.
                return await context.RoomVersions
                    .Where(v => v.MainRoomId == mainRoomId)
                    .OrderBy(v => v.VersionIndex)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddRoomVersionAsync(RoomVersion version)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // VersionIndex comes from the caller, as for outfit versions.
                context.RoomVersions.Add(version);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task RemoveRoomVersionAsync(Guid versionId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // versionId is the RoomVersion's own key; a missing key means no save.
                var version = await context.RoomVersions.FindAsync(versionId);
                if (version != null)
                {
                    context.RoomVersions.Remove(version);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        // Get version room IDs only (for outfits)
        public async Task<List<Guid>> GetVersionRoomIdsAsync(Guid mainRoomId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Returns room ids only, in VersionIndex order.
                return await context.RoomVersions
                    .Where(v => v.MainRoomId == mainRoomId)
                    .OrderBy(v => v.VersionIndex)
                    .Select(v => v.VersionRoomId)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteRoomVersionAsync(Guid versionId)
        {
            // Delegates, so both method names behave the same.
            await RemoveRoomVersionAsync(versionId);
        }

        // ==================== BULK VERSION QUERIES ====================

        // Get all linked version outfit IDs (for filtering main outfits view)
        public async Task<List<Guid>> GetAllLinkedVersionOutfitIdsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Distinct runs in SQL, so an outfit linked as a version of two main outfits
                // appears once in the result.
                return await context.OutfitVersions
                    .Select(v => v.VersionOutfitId)
                    .Distinct()
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        // Get all linked version room IDs (for filtering main rooms view)
        public async Task<List<Guid>> GetAllLinkedVersionRoomIdsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Same de-duplication for room versions.
                return await context.RoomVersions
                    .Select(v => v.VersionRoomId)
                    .Distinct()
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }
        // ==================== MISSING SCREENSHOTS ====================

        public async Task<List<Outfit>> GetOutfitsWithoutScreenshotsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // string.IsNullOrEmpty is translated to a SQL null-or-empty test, so both missing
                // and blank screenshots match; results are sorted by Name.
                return await context.Outfits
                    .Where(o => string.IsNullOrEmpty(o.ScreenshotBase64))
                    .OrderBy(o => o.Name)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Room>> GetRoomsWithoutScreenshotsAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Same null-or-empty test for rooms, sorted by Name.
                return await context.Rooms
                    .Where(r => string.IsNullOrEmpty(r.ScreenshotBase64))
                    .OrderBy(r => r.Name)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }
        // ==================== CATEGORY METHODS ====================

        public async Task<List<Category>> GetAllCategoriesAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Ascending SortOrder; categories with equal SortOrder have no defined order
                // between them.
                return await context.Categories.OrderBy(c => c.SortOrder).ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Category?> GetFirstCategoryAsync()
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // The category with the lowest SortOrder wins; null when there are no categories.
                return await context.Categories.OrderBy(c => c.SortOrder).FirstOrDefaultAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<Category?> GetCategoryAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Returns null for an unknown id.
                return await context.Categories.FindAsync(id);
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task AddCategoryAsync(Category category)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // The category is inserted as given; SortOrder is not adjusted here.
                context.Categories.Add(category);
                await context.SaveChangesAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<int> UpdateCategoryAsync(Category category)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Copies the four editable fields onto the tracked row instead of calling Update,
                // so only changed columns are written and any other Category columns keep their
                // stored values.
                var existing = await context.Categories.FindAsync(category.Id);
                if (existing != null)
                {
                    existing.Name = category.Name;
                    existing.Color = category.Color;
                    existing.Icon = category.Icon;
                    existing.SortOrder = category.SortOrder;

                    // Update all outfits that use this category
                    var outfitsWithCategory = await context.Outfits
                        .Where(o => o.CategoryId == category.Id)
                        .ToListAsync();

                    // The count is taken before the loop and covers every outfit with this
                    // CategoryId, including ones whose CategoryName already matched; renaming a
                    // category used by three outfits returns 3.
                    int updatedOutfitsCount = outfitsWithCategory.Count;

                    foreach (var outfit in outfitsWithCategory)
                    {
                        // Each outfit stores the category name itself, so it is rewritten here for
                        // outfits to show the new name.
                        outfit.CategoryName = category.Name;
                    }

                    // Category and outfit changes are saved in one call, so they are written
                    // together.
                    await context.SaveChangesAsync();
                    return updatedOutfitsCount;
                }
                else
                {
                    // An unknown id throws rather than returning 0, so a 0 result always means the
                    // category exists but no outfit uses it.
                    throw new InvalidOperationException($"Category with ID {category.Id} not found.");
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task DeleteCategoryAsync(Guid id)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                var category = await context.Categories.FindAsync(id);
                if (category != null)
                {
                    // Check if this is a default category name
                    var defaultCategoryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "Party", "Casual", "Elegant", "Sport", "Beach", "Fantasy", "Business"
                    };
                    // The comparison ignores case, so a category named "party" also counts as
                    // default.
                    bool isDefaultCategory = defaultCategoryNames.Contains(category.Name);

                    // The category is removed and saved first; the side-table write below runs
                    // only after this save succeeded, so a failure there cannot undo the deletion.
                    context.Categories.Remove(category);
                    await context.SaveChangesAsync();

                    // If it was a default category, add to deleted list to prevent regeneration
                    if (isDefaultCategory)
                    {
                        try
                        {
                            // Computes the same path as the constructor rather than reading
                            // _databasePath.
                            var appDataPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "3DXOutfitManager", "Data");
                            var dbPath = Path.Combine(appDataPath, "outfitmanager.db");
                            var connectionString = $"Data Source={dbPath}";

                            // A plain SqliteConnection is used because the side table is created
                            // and filled with raw SQL here.
                            using var connection = new SqliteConnection(connectionString);
                            await connection.OpenAsync();

                            using var command = connection.CreateCommand();
                            // CREATE TABLE IF NOT EXISTS lets this run on every deletion without
                            // failing once the table exists.
                            command.CommandText = @"
                            CREATE TABLE IF NOT EXISTS DeletedDefaultCategories (
                                CategoryName TEXT NOT NULL PRIMARY KEY,
                                DeletedAt TEXT NOT NULL
                            );";
                            await command.ExecuteNonQueryAsync();

                            // INSERT OR REPLACE keyed on CategoryName means deleting the same
                            // default name twice keeps one row with the newer DeletedAt.
                            command.CommandText = @"
                            INSERT OR REPLACE INTO DeletedDefaultCategories (CategoryName, DeletedAt) 
                            VALUES (@Name, @DeletedAt);";
                            // Clearing leaves the reused command with exactly the two parameters
                            // added below.
                            command.Parameters.Clear();

                            var nameParam = command.CreateParameter();
                            nameParam.ParameterName = "@Name";
                            // The stored name keeps the category's own casing, even though the
                            // default check above ignores case.
                            nameParam.Value = category.Name;
                            command.Parameters.Add(nameParam);

                            var deletedAtParam = command.CreateParameter();
                            deletedAtParam.ParameterName = "@DeletedAt";
                            // UTC text with no time-zone marker, so anything reading DeletedAt
                            // must treat it as UTC.
                            deletedAtParam.Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                            command.Parameters.Add(deletedAtParam);

                            await command.ExecuteNonQueryAsync();
                        }
                        catch (Exception)
                        {
                            // Don't throw - category was deleted successfully
                        }
                    }
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        public async Task<List<Outfit>> GetOutfitsByCategoryAsync(Guid categoryId)
        {
            var context = new OutfitManagerDbContext(_options);
            try
            {
                // Filters on CategoryId only, not on the stored CategoryName, and returns outfits
                // unordered.
                return await context.Outfits
                    .Where(o => o.CategoryId == categoryId)
                    .ToListAsync();
            }
            finally
            {
                context?.Dispose();
            }
        }
    }
}
