using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using OutfitManager.Data;

namespace OutfitManager.Services
{
    /// <summary>
    /// Database Migration Tool - Forceert database schema updates
    /// Dit lost de "no such column: e.CategoryId" error op
    /// </summary>
    public class DatabaseMigrationTool
    {
        /// <summary>
        /// Later steps depend on earlier ones: Categories and DeletedDefaultCategories are created
        /// before the seeding loop reads them, and the Events columns are added before the IsAllDay
        /// rewrite and the indexes that name them. Reordering these blocks would make those
        /// statements fail on a database that lacks the newer tables or columns.
        /// </summary>
        public static void RunMigration(DbContextOptions<OutfitManagerDbContext> options)
        {
            // An exception from any step is passed on to the caller, and there is no transaction,
            // so a failure partway through keeps the steps already done and skips the rest. Each
            // step checks before it changes anything, so the next startup can run it all again and
            // carry on.
            try
            {
                // Database path: ApplicationData
                string databasePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "3DXOutfitManager", "Data"), "outfitmanager.db");
                
                // With the default open mode, Microsoft.Data.Sqlite creates the file if it is
                // missing. In that case the Outfits, Events and Settings steps find no tables and
                // do nothing, while the Categories and DeletedDefaultCategories tables are created
                // and seeded. If the Data folder does not exist, Open throws and the run ends with
                // that error.
                using (var connection = new SqliteConnection($"Data Source={databasePath}"))
                {
                    // The connection stays open across every step and is closed when the using
                    // block ends, including when a step throws.
                    connection.Open();
                    
                    // The same command serves every statement below. Setting CommandText replaces
                    // the SQL each time, but parameters stay attached until cleared, which is why
                    // each parameterized query in the seeding loop starts with Parameters.Clear.
                    using (var cmd = connection.CreateCommand())
                    {
                        // 1. Check if Outfits table exists
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='Outfits';";
                        // ExecuteScalar returns the first column of the first row, here the table
                        // name, or null when the query finds no row, so a missing Outfits table
                        // shows up as null.
                        object? outfitsTableExists = cmd.ExecuteScalar();
                        
                        // When the Outfits table is absent, both column steps are skipped and
                        // nothing is created for Outfits; that table is left to whatever else
                        // builds the schema.
                        if (outfitsTableExists != null && outfitsTableExists != DBNull.Value)
                        {
                            // 2. Check if CategoryId column exists in Outfits
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Outfits') WHERE name='CategoryId';";
                            int categoryIdExists = Convert.ToInt32(cmd.ExecuteScalar());
                            
                            if (categoryIdExists == 0)
                            {
                                // The column is added as nullable TEXT, so every existing outfit
                                // reads NULL here until the app writes a category to it; no
                                // existing data is moved into it.
                                cmd.CommandText = "ALTER TABLE Outfits ADD COLUMN CategoryId TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }
                            
                            // 3. Check if CategoryName column exists in Outfits
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Outfits') WHERE name='CategoryName';";
                            // Checked separately from CategoryId, so a database that has only one
                            // of the two columns gets just the missing one.
                            int categoryNameExists = Convert.ToInt32(cmd.ExecuteScalar());
                            
                            if (categoryNameExists == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Outfits ADD COLUMN CategoryName TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        
                        // 4. Check if Categories table exists
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='Categories';";
                        object? categoriesTableExists = cmd.ExecuteScalar();
                        
                        // The table is created only when sqlite_master has no entry for it; an
                        // existing Categories table keeps its columns as they are, even if they
                        // differ from the definition below.
                        if (categoriesTableExists == null || categoriesTableExists == DBNull.Value)
                        {
                            // Create Categories table
                            cmd.CommandText = @"
                        CREATE TABLE IF NOT EXISTS Categories (
                            Id TEXT NOT NULL PRIMARY KEY,
                            Name TEXT NOT NULL,
                            Color TEXT NOT NULL,
                            Icon TEXT NOT NULL,
                            SortOrder INTEGER NOT NULL
                        );";
                            cmd.ExecuteNonQuery();
                        }
                        
                        // 5. Check if default categories exist
                        var defaultCategories = new[]
                        {
                            ("550e8400-e29b-41d4-a716-446655440000", "Party", "#d946ef", "🎉", 0),
                            ("550e8400-e29b-41d4-a716-446655440001", "Casual", "#8b5cf6", "👕", 1),
                            ("550e8400-e29b-41d4-a716-446655440002", "Elegant", "#ec4899", "💎", 2),
                            ("550e8400-e29b-41d4-a716-446655440003", "Sport", "#06b6d4", "⚽", 3),
                            ("550e8400-e29b-41d4-a716-446655440004", "Beach", "#f9a8d4", "🏖️", 4),
                            ("550e8400-e29b-41d4-a716-446655440005", "Fantasy", "#c084fc", "🦄", 5),
                            ("550e8400-e29b-41d4-a716-446655440006", "Business", "#a855f7", "💼", 6)
                        };
                        
                        // 6. Check if DeletedDefaultCategories table exists
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='DeletedDefaultCategories';";
                        object? deletedCategoriesTableExists = cmd.ExecuteScalar();
                        
                        // This table has to exist before the seeding loop, whose first query reads
                        // it; without it that SELECT would fail with "no such table" and end the
                        // run before any default is seeded.
                        if (deletedCategoriesTableExists == null)
                        {
                            // Create DeletedDefaultCategories table
                            cmd.CommandText = @"
                        CREATE TABLE IF NOT EXISTS DeletedDefaultCategories (
                            CategoryName TEXT NOT NULL PRIMARY KEY,
                            DeletedAt TEXT NOT NULL
                        );";
                            cmd.ExecuteNonQuery();
                        }
                        
                        // Goes up once for each default that was neither recorded as deleted nor
                        // already present, that is, once per inserted row.
                        int categoriesAdded = 0;
                        // Seeding checks the user's deletions before checking whether the category
                        // exists. That order keeps a default the user removed from being added
                        // again on every start. The deletion check matches by Name; the existence
                        // check by Name or Id, so a renamed default is not inserted again under
                        // its taken Id.
                        foreach (var category in defaultCategories)
                        {
                            // Check if category was deleted by user
                            cmd.CommandText = "SELECT COUNT(*) FROM DeletedDefaultCategories WHERE CategoryName = @Name;";
                            // Clearing first drops any parameters left from the previous
                            // iteration's existence check or insert, so only this query's @Name is
                            // bound.
                            cmd.Parameters.Clear();
                            var deletedNameParam = cmd.CreateParameter();
                            deletedNameParam.ParameterName = "@Name"; deletedNameParam.Value = category.Item2; cmd.Parameters.Add(deletedNameParam);
                            // CategoryName is the primary key of DeletedDefaultCategories, so the
                            // count is 0 or 1. The match is on exact text: under SQLite's default
                            // case-sensitive comparison a record stored as "party" would not match
                            // the default "Party".
                            int isDeleted = Convert.ToInt32(cmd.ExecuteScalar());
                            
                            if (isDeleted > 0)
                            {
                                // A deleted default is skipped without looking at Categories, so a
                                // row that still exists under that name is left untouched as well.
                                continue;
                            }
                            
                            // Check if category already exists
                            cmd.CommandText = "SELECT COUNT(*) FROM Categories WHERE Name = @Name OR Id = @Id;";
                            // The deletion query's @Name is cleared here; this query binds both
                            // @Name and @Id, each from the same tuple as the insert below would
                            // use.
                            cmd.Parameters.Clear();
                            var nameParam = cmd.CreateParameter();
                            nameParam.ParameterName = "@Name"; nameParam.Value = category.Item2; cmd.Parameters.Add(nameParam);
                            var existingIdParam = cmd.CreateParameter();
                            existingIdParam.ParameterName = "@Id"; existingIdParam.Value = category.Item1; cmd.Parameters.Add(existingIdParam);
                            
                            // A category that already exists under this name or Id is left
                            // unchanged, so its edited name, colour, icon or order is kept.
                            int exists = Convert.ToInt32(cmd.ExecuteScalar());
                            
                            // Example: if the user already has their own category named "Sport"
                            // under a different Id, the count is 1 and the default Sport row is
                            // not inserted. Likewise a row that already holds the first tuple's Id
                            // blocks the Party insert, whatever that row is called.
                            if (exists == 0)
                            {
                                // The tuple fields map by position: Item1 to Id, Item2 to Name,
                                // Item3 to Color, Item4 to Icon and Item5 to SortOrder. Because
                                // the Ids are fixed strings, a given default gets the same Id in
                                // every database this step seeds.
                                cmd.CommandText = "INSERT INTO Categories (Id, Name, Color, Icon, SortOrder) VALUES (@Id, @Name, @Color, @Icon, @SortOrder);";
                                cmd.Parameters.Clear();
                                var idParam = cmd.CreateParameter();
                                idParam.ParameterName = "@Id"; idParam.Value = category.Item1; cmd.Parameters.Add(idParam);
                                // After Clear the earlier nameParam object is no longer attached
                                // to the command, so a new parameter is created and stored in the
                                // same variable.
                                nameParam = cmd.CreateParameter();
                                nameParam.ParameterName = "@Name"; nameParam.Value = category.Item2; cmd.Parameters.Add(nameParam);
                                var colorParam = cmd.CreateParameter();
                                colorParam.ParameterName = "@Color"; colorParam.Value = category.Item3; cmd.Parameters.Add(colorParam);
                                var iconParam = cmd.CreateParameter();
                                iconParam.ParameterName = "@Icon"; iconParam.Value = category.Item4; cmd.Parameters.Add(iconParam);
                                var sortParam = cmd.CreateParameter();
                                sortParam.ParameterName = "@SortOrder"; sortParam.Value = category.Item5; cmd.Parameters.Add(sortParam);
                                cmd.ExecuteNonQuery();
                                // Counted only after ExecuteNonQuery returns; an insert that
                                // throws ends the whole run instead.
                                categoriesAdded++;
                            }
                        }
                        
                        // === EVENTS TABLE MIGRATIONS ===
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='Events';";
                        // This lookup result is reused by the recurrence block further down, which
                        // does not query sqlite_master again.
                        object? eventsTableExists = cmd.ExecuteScalar();

                        if (eventsTableExists != null && eventsTableExists != DBNull.Value)
                        {
                            // StartTime
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='StartTime';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // StartTime and EndTime are added as nullable TEXT; old events get
                                // NULL in both, which the IsAllDay rewrite below treats as
                                // all-day.
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN StartTime TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }

                            // EndTime
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='EndTime';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN EndTime TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }

                            // IsAllDay
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='IsAllDay';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // Unlike the recurrence flags, IsAllDay has no default, so
                                // existing rows start with NULL here; the UPDATE below fills it in
                                // during the same run.
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN IsAllDay INTEGER;";
                                cmd.ExecuteNonQuery();
                            }

                            // Correct existing data: set IsAllDay based on StartTime/EndTime
                            cmd.CommandText = @"
                        UPDATE Events
                        SET IsAllDay = CASE
                            WHEN (StartTime IS NOT NULL AND TRIM(StartTime) <> '') OR (EndTime IS NOT NULL AND TRIM(EndTime) <> '') THEN 0
                            ELSE 1
                        END;";
                            // The UPDATE has no WHERE clause and runs on every call, not only when
                            // a column was just added, so IsAllDay is recomputed for every event
                            // each time. A row with StartTime "09:00" gets 0. A row whose
                            // StartTime is only spaces and whose EndTime is NULL is blank on both
                            // sides after TRIM, so it gets 1. Any IsAllDay value stored some other
                            // way is replaced by this rule on the next run.
                            cmd.ExecuteNonQuery();
                        }
                        
                        // === RECURRING EVENTS MIGRATIONS ===
                        if (eventsTableExists != null && eventsTableExists != DBNull.Value)
                        {
                            // IsRecurring
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='IsRecurring';";
                            // With a DEFAULT in ADD COLUMN, SQLite reports that default for rows
                            // that existed before, so old events read IsRecurring 0 without any
                            // UPDATE.
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN IsRecurring INTEGER DEFAULT 0;";
                                cmd.ExecuteNonQuery();
                            }

                            // RecurrenceType
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='RecurrenceType';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // Nullable with no default, so existing events have no recurrence
                                // type until one is written.
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN RecurrenceType TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }

                            // RecurrenceInterval
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='RecurrenceInterval';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // Existing events read RecurrenceInterval 1 in the same way as the
                                // IsRecurring default above.
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN RecurrenceInterval INTEGER DEFAULT 1;";
                                cmd.ExecuteNonQuery();
                            }

                            // IsTemplate
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='IsTemplate';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN IsTemplate INTEGER DEFAULT 0;";
                                cmd.ExecuteNonQuery();
                            }

                            // ParentRecurringEventId
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Events') WHERE name='ParentRecurringEventId';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Events ADD COLUMN ParentRecurringEventId TEXT NULL;";
                                cmd.ExecuteNonQuery();
                            }

                            // Create index for ParentRecurringEventId
                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS IX_Events_ParentRecurringEventId ON Events (ParentRecurringEventId);";
                            // The indexes come after the column steps because an index on a
                            // missing column fails; IF NOT EXISTS lets these statements repeat on
                            // every run without a prior check.
                            cmd.ExecuteNonQuery();

                            // Create index for IsTemplate
                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS IX_Events_IsTemplate ON Events (IsTemplate);";
                            cmd.ExecuteNonQuery();
                        }

                        // === SETTINGS TABLE MIGRATIONS ===
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='Settings';";
                        object? settingsTableExists = cmd.ExecuteScalar();

                        // Only a Settings table that already exists gets columns here; none is
                        // created when it is missing.
                        if (settingsTableExists != null && settingsTableExists != DBNull.Value)
                        {
                            // EnableUISounds
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='EnableUISounds';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // Each Settings column carries a default, so existing settings
                                // rows pick it up at once: EnableUISounds,
                                // EnableNotificationSounds and EnableNotifications read 1,
                                // SoundVolume 0.7, NotificationTiming "OneHour", and
                                // Use12HourClock, AutoBackupEnabled and ShowVersionsInMainView 0.
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN EnableUISounds INTEGER DEFAULT 1;";
                                cmd.ExecuteNonQuery();
                            }

                            // SoundVolume
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='SoundVolume';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                // Declared REAL so the fractional default is stored as a
                                // floating-point value rather than truncated.
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN SoundVolume REAL DEFAULT 0.7;";
                                cmd.ExecuteNonQuery();
                            }

                            // EnableNotificationSounds
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='EnableNotificationSounds';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN EnableNotificationSounds INTEGER DEFAULT 1;";
                                cmd.ExecuteNonQuery();
                            }

                            // EnableNotifications
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='EnableNotifications';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN EnableNotifications INTEGER DEFAULT 1;";
                                cmd.ExecuteNonQuery();
                            }

                            // NotificationTiming
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='NotificationTiming';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN NotificationTiming TEXT DEFAULT 'OneHour';";
                                cmd.ExecuteNonQuery();
                            }

                            // Use12HourClock
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='Use12HourClock';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN Use12HourClock INTEGER DEFAULT 0;";
                                cmd.ExecuteNonQuery();
                            }

                            // AutoBackupEnabled
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='AutoBackupEnabled';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN AutoBackupEnabled INTEGER DEFAULT 0;";
                                cmd.ExecuteNonQuery();
                            }

                            // BackupLocation
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='BackupLocation';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN BackupLocation TEXT DEFAULT '';";
                                cmd.ExecuteNonQuery();
                            }

                            // ShowVersionsInMainView
                            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Settings') WHERE name='ShowVersionsInMainView';";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                cmd.CommandText = "ALTER TABLE Settings ADD COLUMN ShowVersionsInMainView INTEGER DEFAULT 0;";
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
