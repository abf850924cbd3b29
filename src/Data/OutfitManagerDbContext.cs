using Microsoft.EntityFrameworkCore;
using OutfitManager.Models;

namespace OutfitManager.Data
{
    /// <summary>
    /// EF Core context over the SQLite database; its table names are the ones the raw SQL in
    /// DatabaseMigrationTool and BackupService uses.
    /// </summary>
    public class OutfitManagerDbContext : DbContext
    {
        public OutfitManagerDbContext(DbContextOptions<OutfitManagerDbContext> options) : base(options)
        {
        }

        public DbSet<Avatar> Avatars => Set<Avatar>();
        public DbSet<Outfit> Outfits => Set<Outfit>();
        public DbSet<Room> Rooms => Set<Room>();
        public DbSet<Event> Events => Set<Event>();
        public DbSet<Settings> Settings => Set<Settings>();
        public DbSet<OutfitVersion> OutfitVersions => Set<OutfitVersion>();
        public DbSet<RoomVersion> RoomVersions => Set<RoomVersion>();
        public DbSet<Category> Categories => Set<Category>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Settings is a single row whose key the model does not expose.
            modelBuilder.Entity<Settings>().Property<int>("Id");
            modelBuilder.Entity<Settings>().HasKey("Id");
            // The migration tool stores the timing as text ('OneHour').
            modelBuilder.Entity<Settings>().Property(s => s.NotificationTiming).HasConversion<string>();

            // AvatarId is a shadow foreign key, set by name in DatabaseService.AddOutfitForAvatarAsync.
            modelBuilder.Entity<Avatar>()
                .HasMany(a => a.Outfits)
                .WithOne()
                .HasForeignKey("AvatarId")
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Outfit>().Property(o => o.CategoryName).IsRequired(false);
            modelBuilder.Entity<Outfit>().Ignore(o => o.IsSelected);

            modelBuilder.Entity<Event>().Property(e => e.RecurrenceType).HasConversion<string>();

            // DatabaseMigrationTool seeds the default categories with lower-case ids.
            modelBuilder.Entity<Category>().Property(c => c.Id)
                .HasConversion(id => id.ToString(), text => Guid.Parse(text))
                .ValueGeneratedOnAdd();
        }
    }
}
