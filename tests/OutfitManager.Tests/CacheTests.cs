/*
 * Checks CacheClearingService end to end on a Documents folder inside the test's temporary root:
 * the cache path it reports, the existence check, the size in bytes and clearing. The
 * user-dirs.dirs file is written in Root, which acts as the config home, and it points the
 * Documents folder there.
 */
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class CacheTests : TempDataTest
{
    [Fact]
    public async Task AvatarCache_IsSeenSizedAndCleared()
    {
        // On Linux the Documents folder comes from XDG_DOCUMENTS_DIR in $XDG_CONFIG_HOME/user-dirs.dirs and must exist.
        var documents = Path.Combine(Root, "Documents");
        Directory.CreateDirectory(documents);
        File.WriteAllText(Path.Combine(Root, "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{documents}\"\n");
        var service = new CacheClearingService();
        var cache = service.GetCachePath();
        Assert.Equal(Path.Combine(documents, "3DXChat", "Cache", "Avatars.cache"), cache);

        // The folder exists but the cache file does not yet.
        Assert.False(service.CacheExists());
        Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
        // 1536 bytes of zeros, so GetCacheSize must report the file length in bytes, 1536.
        File.WriteAllBytes(cache, new byte[1536]);
        Assert.True(service.CacheExists());
        Assert.Equal(1536, service.GetCacheSize());

        // After clearing, both the file system and the service's own check report the file gone.
        Assert.True(await service.ClearCacheAsync());
        Assert.False(File.Exists(cache));
        Assert.False(service.CacheExists());
    }
}
