/*
 * Plays short UI sound effects bundled as application resources. PlaySound is gated by the
 * EnableUISounds flag in the current Settings unless forcePlay is set. It copies the named
 * resource to a uniquely named temp file, opens a new MediaPlayer on it and starts playback once
 * the media opens. When playback ends or fails, it closes the player and deletes the file. The
 * four public Play methods only pick a file name. Settings come from the optional SettingsService
 * at construction and can be replaced through UpdateSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    public class SoundManager
    {
        private const double DEFAULT_VOLUME = 0.1; // 10% volume
        
        private readonly SettingsService? _settingsService;
        private Settings? _settings;
        private readonly MediaPlayer _mediaPlayer = new MediaPlayer();
        /// <summary>
        /// Holds every player from Open until its ended or failed callback, which keeps it
        /// reachable while it plays. All access goes through _playersLock.
        /// </summary>
        private readonly List<MediaPlayer> _activePlayers = new List<MediaPlayer>();
        private readonly object _playersLock = new object();
        
        /// <summary>
        /// Without a settings service _settings stays null, so sounds play only when forcePlay is
        /// passed, at DEFAULT_VOLUME.
        /// </summary>
        public SoundManager(SettingsService? settingsService = null)
        {
            _settingsService = settingsService;
            if (_settingsService != null)
            {
                _settings = _settingsService.LoadSettings();
            }
            
            _mediaPlayer.Volume = DEFAULT_VOLUME;
            _mediaPlayer.MediaFailed += (s, e) =>
            {
                // Silently handle media failures
            };
        }
        
        public void UpdateSettings(Settings settings)
        {
            _settings = settings;
            // Only this shared player gets the new volume here; each later PlaySound reads the
            // volume from _settings itself.
            _mediaPlayer.Volume = _settings?.SoundVolume ?? DEFAULT_VOLUME;
        }
        
        private void PlaySound(string soundFileName, bool forcePlay = false)
        {
            
            // Check if UI sounds are enabled (unless forcePlay is true for testing)
            if (!forcePlay && (_settings == null || !_settings.EnableUISounds))
            {
                return;
            }
            
            try
            {
                // Load from embedded resource
                var resourceUri = new Uri($"pack://application:,,,/Assets/Sounds/{soundFileName}");
                var resourceInfo = Application.GetResourceStream(resourceUri);
                
                if (resourceInfo?.Stream == null)
                {
                    return;
                }
                
                // Create temp file path
                var tempPath = Path.Combine(Path.GetTempPath(), $"OutfitMgr_{Guid.NewGuid()}_{soundFileName}");
                
                using (var resourceStream = resourceInfo.Stream)
                using (var fileStream = File.Create(tempPath))
                {
                    resourceStream.CopyTo(fileStream);
                }
                
                // Create a new MediaPlayer instance for each sound to allow overlapping
                var volume = _settings?.SoundVolume ?? DEFAULT_VOLUME;
                var player = new MediaPlayer
                {
                    Volume = volume,
                    IsMuted = false
                };
                
                // The player is closed and removed from the active list when playback ends or
                // fails.
                player.MediaFailed += (s, e) => 
                {
                    // Clean up on failure
                    try { player.Close(); } catch { }
                    try { File.Delete(tempPath); } catch { }
                    
                    lock (_playersLock)
                    {
                        _activePlayers.Remove(player);
                    }
                };
                
                player.MediaEnded += (s, e) =>
                {
                    // Clean up after playing
                    try { player.Close(); } catch { }
                    try { File.Delete(tempPath); } catch { }
                    
                    // Remove from active players
                    lock (_playersLock)
                    {
                        _activePlayers.Remove(player);
                    }
                };
                
                // Open returns before the media is loaded, so playback is started from this
                // callback rather than right after Open.
                player.MediaOpened += (s, e) =>
                {
                    player.Position = TimeSpan.Zero;
                    player.Play();
                };
                
                // Add to active players list
                lock (_playersLock)
                {
                    _activePlayers.Add(player);
                }
                
                // Any exception up to here, such as a failure writing the temp file, is swallowed
                // and no sound plays.
                player.Open(new Uri(tempPath, UriKind.Absolute));
            }
            catch (Exception)
            {
                // Silently handle sound playback errors
            }
        }
        
        public void PlayClickSound(bool forcePlay = false)
        {
            PlaySound("click.wav", forcePlay);
        }
        
        public void PlayHoverSound(bool forcePlay = false)
        {
            PlaySound("hover.wav", forcePlay);
        }
        
        public void PlaySuccessSound(bool forcePlay = false)
        {
            PlaySound("success.wav", forcePlay);
        }
        
        public void PlayErrorSound(bool forcePlay = false)
        {
            PlaySound("error.wav", forcePlay);
        }
        
        /// <summary>
        /// Changes only the Settings object held here; the new volume applies to players created by
        /// later PlaySound calls, and nothing is saved. With no settings loaded the call has no
        /// effect.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_settings != null)
            {
                _settings.SoundVolume = volume;
            }
        }
    }
}
