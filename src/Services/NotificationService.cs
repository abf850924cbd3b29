using System;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Threading.Tasks;
using System.IO;
using OutfitManager.Models;

namespace OutfitManager.Services;

/// <summary>
/// Service for showing Windows toast notifications.
/// </summary>
public class NotificationService
{
    private const string AppId = "3DXChatOutfitManager";

    public event Action<Event>? NotificationClicked;

    /// <summary>
    /// async void returns to the caller at the first await, so the scheduler records the event as
    /// notified before the toast is shown. Without playSound (Settings.EnableNotificationSounds)
    /// the toast is silent.
    /// </summary>
    public async void ShowEventReminder(Event evt, TimeSpan timeUntil, bool playSound)
    {
        // 90 minutes shows "1.5 hour(s)". 59.6 minutes rounds to "60 minute(s)", because the hour
        // form starts only at 60.
        string timeUntilText = timeUntil.TotalMinutes >= 60 
            ? $"{Math.Round(timeUntil.TotalHours, 1)} hour(s)" 
            : $"{Math.Round(timeUntil.TotalMinutes)} minute(s)";

        string eventTimeText = evt.IsAllDay 
            ? $"All-day event on {evt.EventDate:MMM dd, yyyy}" 
            : $"Starts at {evt.FormattedStartTime} on {evt.EventDate:MMM dd, yyyy}";

        // Try to obtain the screenshot of the outfit assigned to this event
        string? heroImagePath = null;
        // Any failure while loading or writing the screenshot only drops the hero image, and the
        // reminder still shows.
        try
        {
            if (evt.AssignedOutfitId != null)
            {
                var mainWindow = System.Windows.Application.Current.MainWindow;
                if (mainWindow is System.Windows.FrameworkElement fe && fe.DataContext is OutfitManager.ViewModels.MainViewModel viewModel)
                {
                    var db = viewModel.DatabaseService;
                    if (db != null)
                    {
                        var outfit = await db.GetOutfitAsync(evt.AssignedOutfitId.Value);
                        if (outfit != null && !string.IsNullOrEmpty(outfit.ScreenshotBase64))
                        {
                            byte[] bytes = Convert.FromBase64String(outfit.ScreenshotBase64);
                            // A unique name per toast, so concurrent reminders do not overwrite
                            // each other's image.
                            heroImagePath = Path.Combine(Path.GetTempPath(), $"OutfitMgr_{Guid.NewGuid()}.png");
                            File.WriteAllBytes(heroImagePath, bytes);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // If anything fails, continue showing notification without hero image
            heroImagePath = null;
        }

        try
        {
            // Build toast
            var builder = new ToastContentBuilder()
                .AddArgument("eventId", evt.Id.ToString())
                .AddText("Event Reminder: " + evt.Name)
                .AddText(timeUntilText + " until event")
                .AddText(eventTimeText);

            if (!string.IsNullOrEmpty(heroImagePath))
            {
                builder.AddHeroImage(new Uri(heroImagePath));
            }

            if (!playSound)
            {
                builder.AddAudio(new ToastAudio { Silent = true });
            }

            builder.Show();

            // Clean up temporary image after short delay if it was created
            if (!string.IsNullOrEmpty(heroImagePath))
            {
                // The file is kept for 30 seconds so the toast can load it, then deleted. If the
                // delete fails, the file stays in the temp folder.
                _ = Task.Delay(30000).ContinueWith(_ =>
                {
                    try { File.Delete(heroImagePath); } catch { }
                });
            }
        }
        catch (Exception)
        {
            // Fallback to message box if toast fails
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(
                    $"Event Reminder: {evt.Name}\n\n{timeUntilText} until event\n{eventTimeText}", 
                    "Event Reminder", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Information);
                // MessageBox.Show blocks, so the clicked event fires only after the user closes
                // the box.
                NotificationClicked?.Invoke(evt);
            });
        }
    }

    /// <summary>
    /// Tests notification display.
    /// </summary>
    public void TestNotification()
    {
        var toast = new ToastContentBuilder()
            .AddText("Test Notification")
            .AddText("Notifications are working correctly!");
        
        toast.Show();
    }
}
