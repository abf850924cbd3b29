/*
 * A six-step first-run wizard: welcome, avatar name and gender, a required outfit folder, an
 * optional room folder, a quick-start step and a summary. Next validates the visible step against
 * its controls and then copies those values into private fields before advancing. UpdateUI shows
 * only the panel for _currentStep and animates a progress bar scaled to the step fraction. On the
 * last step, Next builds CreatedAvatar from the saved name and gender, writes a flag file under
 * the user's application-data folder and closes with a true result. The chosen folders are exposed
 * through OutfitFolder and RoomFolder instead of being put on the avatar.
 */
using Microsoft.Win32;
using OutfitManager.Models;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;

namespace OutfitManager.Windows
{
    public partial class OnboardingWindow : Window
    {
        /// <summary>
        /// This is one-based and runs from 1 to TotalSteps. Only Next, Back and the room-folder
        /// skip change it.
        /// </summary>
        private int _currentStep = 1;
        /// <summary>
        /// Must match the six step panels and the cases in UpdateUI and AnimateStepTransition.
        /// </summary>
        private const int TotalSteps = 6;

        /// <summary>
        /// Stays null until CompleteOnboarding runs.
        /// </summary>
        public Avatar? CreatedAvatar { get; private set; }

        /// <summary>
        /// These hold the text saved when Next or Skip left steps 3 and 4. A value is empty if that
        /// step was never saved.
        /// </summary>
        public string OutfitFolder => _outfitFolder;
        public string RoomFolder => _roomFolder;

        private string _avatarName = string.Empty;
        /// <summary>
        /// If no gender radio was ever checked, this holds the enum's default value.
        /// </summary>
        private Gender _avatarGender;
        private string _outfitFolder = string.Empty;
        private string _roomFolder = string.Empty;

        public OnboardingWindow()
        {
            InitializeComponent();
            UpdateUI();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Validierung für den aktuellen Schritt
            if (!ValidateCurrentStep())
                return;

            // Daten speichern
            SaveCurrentStepData();

            // From step 5, Next moves to the summary step 6. From step 6 it completes instead of
            // advancing.
            if (_currentStep < TotalSteps)
            {
                // The step is increased first because AnimateStepTransition and UpdateUI both read
                // _currentStep to pick the new panel.
                _currentStep++;
                AnimateStepTransition();
                UpdateUI();
            }
            else
            {
                // Onboarding abgeschlossen
                CompleteOnboarding();
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Going back skips validation and saving. The fields keep what the last successful
            // Next stored, even if the text boxes were edited since.
            if (_currentStep > 1)
            {
                _currentStep--;
                AnimateStepTransition();
                UpdateUI();
            }
        }

        /// <summary>
        /// This reads the text boxes rather than the fields, because SaveCurrentStepData runs only
        /// after validation passes. Steps 1, 5 and 6 have nothing to check.
        /// </summary>
        private bool ValidateCurrentStep()
        {
            switch (_currentStep)
            {
                case 2: // Avatar erstellen
                    if (string.IsNullOrWhiteSpace(AvatarNameTextBox.Text))
                    {
                        MessageBox.Show("Please enter an avatar name.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    return true;

                case 3: // Ordner festlegen
                    if (string.IsNullOrWhiteSpace(OutfitFolderTextBox.Text))
                    {
                        MessageBox.Show("Please select an outfit folder for this avatar.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    // Directory.Exists is false both for a missing path and for a path that names
                    // a file.
                    if (!Directory.Exists(OutfitFolderTextBox.Text))
                    {
                        MessageBox.Show("The selected folder does not exist.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    return true;

                // An empty room folder passes. Only a non-empty path must name an existing folder.
                case 4: // Room-Ordner festlegen (optional)
                    // Room-Ordner ist optional, daher keine zwingende Validierung
                    if (!string.IsNullOrWhiteSpace(RoomFolderTextBox.Text))
                    {
                        if (!Directory.Exists(RoomFolderTextBox.Text))
                        {
                            MessageBox.Show("The selected folder does not exist.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                    return true;

                default:
                    return true;
            }
        }

        private void SaveCurrentStepData()
        {
            switch (_currentStep)
            {
                case 2: // Avatar erstellen
                    _avatarName = AvatarNameTextBox.Text;
                    // If no radio is checked, _avatarGender keeps its earlier value, either from a
                    // previous pass or the enum default.
                    if (FemaleGenderRadio.IsChecked == true)
                        _avatarGender = Gender.Female;
                    else if (MaleGenderRadio.IsChecked == true)
                        _avatarGender = Gender.Male;
                    else if (OtherGenderRadio.IsChecked == true)
                        _avatarGender = Gender.Other;
                    break;

                case 3: // Ordner festlegen
                    _outfitFolder = OutfitFolderTextBox.Text;
                    break;

                case 4: // Room-Ordner festlegen
                    _roomFolder = RoomFolderTextBox.Text ?? string.Empty;
                    break;
            }
        }

        private void UpdateUI()
        {
            // Alle Steps ausblenden
            Step1_Welcome.Visibility = Visibility.Collapsed;
            // Every panel is collapsed first so that exactly one is visible after the switch.
            Step2_CreateAvatar.Visibility = Visibility.Collapsed;
            Step3_SetFolder.Visibility = Visibility.Collapsed;
            Step4_SetRoomFolder.Visibility = Visibility.Collapsed;
            Step5_QuickStart.Visibility = Visibility.Collapsed;
            Step6_Complete.Visibility = Visibility.Collapsed;

            // Aktuellen Step anzeigen
            switch (_currentStep)
            {
                case 1:
                    Step1_Welcome.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Collapsed;
                    NextButton.Content = "Let's Start! →";
                    break;

                case 2:
                    Step2_CreateAvatar.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Content = "Next →";
                    break;

                case 3:
                    Step3_SetFolder.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Content = "Next →";
                    break;

                case 4:
                    Step4_SetRoomFolder.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Content = "Next →";
                    break;

                case 5:
                    Step5_QuickStart.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Content = "Next →";
                    break;

                case 6:
                    Step6_Complete.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Content = "Start Using! 🚀";

                    // Zusammenfassung anzeigen
                    SummaryAvatarName.Text = _avatarName;
                    // The summary uses the saved fields, not the text boxes, so it shows what
                    // passed validation on steps 2 to 4.
                    SummaryGender.Text = _avatarGender.ToString();
                    SummaryFolder.Text = _outfitFolder;
                    SummaryRoomFolder.Text = _roomFolder;
                    break;
            }

            // Progress Bar aktualisieren
            ProgressText.Text = $"Step {_currentStep} of {TotalSteps}";
            // For example, step 3 gives 3 / 6 = 0.5, half the track, and step 6 gives 1.0, the
            // full width.
            var progressPercentage = (double)_currentStep / TotalSteps;

            // Width auf Auto setzen für ScaleTransform
            ProgressBar.Width = double.NaN; // Auto
            ProgressBar.HorizontalAlignment = HorizontalAlignment.Stretch;

            // ScaleX animieren statt Width
            var animation = new DoubleAnimation
            {
                To = progressPercentage,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            // The animation runs from the current ScaleX to the new fraction, so going back
            // animates the bar shrinking.
            ProgressScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, animation);
        }

        private void AnimateStepTransition()
        {
            // The storyboard is started on the panel of the new step. This runs before UpdateUI
            // makes that panel visible.
            var storyboard = (Storyboard)FindResource("SlideInFromRight");

            // Target auf den aktuellen Step setzen
            switch (_currentStep)
            {
                case 1:
                    storyboard.Begin(Step1_Welcome);
                    break;
                case 2:
                    storyboard.Begin(Step2_CreateAvatar);
                    break;
                case 3:
                    storyboard.Begin(Step3_SetFolder);
                    break;
                case 4:
                    storyboard.Begin(Step4_SetRoomFolder);
                    break;
                case 5:
                    storyboard.Begin(Step5_QuickStart);
                    break;
                case 6:
                    storyboard.Begin(Step6_Complete);
                    break;
            }
        }

        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            // Ordnerauswahl mit OpenFileDialog
            var dialog = new OpenFileDialog
            {
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder",
                Title = "Select Outfit Folder"
            };

            if (dialog.ShowDialog() == true)
            {
                // The file dialog serves as a folder picker. The user opens a folder and accepts
                // the placeholder name, which CheckFileExists = false allows. GetDirectoryName
                // then drops that last segment. For example, C:\Outfits\Select Folder becomes
                // C:\Outfits.
                var path = Path.GetDirectoryName(dialog.FileName);
                if (!string.IsNullOrEmpty(path))
                {
                    // Only the text box changes here. The field is set when Next saves step 3.
                    OutfitFolderTextBox.Text = path;
                }
            }
        }

        private void BrowseRoomFolder_Click(object sender, RoutedEventArgs e)
        {
            // Ordnerauswahl mit OpenFileDialog
            var dialog = new OpenFileDialog
            {
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder",
                Title = "Select Room Folder"
            };

            if (dialog.ShowDialog() == true)
            {
                // This uses the same placeholder-name technique as the outfit folder picker.
                var path = Path.GetDirectoryName(dialog.FileName);
                if (!string.IsNullOrEmpty(path))
                {
                    RoomFolderTextBox.Text = path;
                }
            }
        }

        private void CompleteOnboarding()
        {
            // Avatar erstellen
            CreatedAvatar = new Avatar
            {
                Name = _avatarName,
                Gender = _avatarGender
            };

            // Flag setzen, dass Onboarding abgeschlossen ist
            SaveOnboardingCompleted();

            // A true result is what tells the caller that onboarding finished and CreatedAvatar is
            // set.
            DialogResult = true;
            Close();
        }

        private void SaveOnboardingCompleted()
        {
            try
            {
                // The settings folder sits under the roaming application-data folder of the
                // current user.
                string settingsDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "3DXOutfitManager");

                if (!Directory.Exists(settingsDir))
                    Directory.CreateDirectory(settingsDir);

                string onboardingFlagPath = Path.Combine(settingsDir, ".onboarding_completed");
                // The flag is the file's existence. Its content is just the local time at
                // completion, written in the current culture's format.
                File.WriteAllText(onboardingFlagPath, DateTime.Now.ToString());
            }
            catch (Exception)
            {
            }
        }

        private void TryScreenshotWizard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Erstelle ein Demo-Outfit für den Assistenten
                var demoOutfit = new Outfit
                {
                    Id = Guid.NewGuid(),
                    Name = "Demo Outfit",
                    Category = OutfitCategory.Casual,
                    Tags = "demo,test",
                    IsFavorite = false,
                    DateAdded = DateTime.Now,
                    ScreenshotBase64 = string.Empty
                };

                // The demo outfit lives only in this call and is not added to any collection here.
                var wizard = new Views.OutfitScreenshotWizard(demoOutfit, true)
                {
                    Owner = this
                };

                // The wizard opens as a modal dialog owned by this window, so it stays in front of
                // the wizard steps.
                wizard.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        private void SkipScreenshotWizard_Click(object sender, RoutedEventArgs e)
        {
            // The quick-start step has no input, so this moves on as Next does.
            Next_Click(sender, e);
        }

        private void SkipRoomFolder_Click(object sender, RoutedEventArgs e)
        {
            // Überspringe Room-Ordner-Auswahl
            RoomFolderTextBox.Text = string.Empty;
            _roomFolder = string.Empty;

            // Gehe zum nächsten Schritt
            SaveCurrentStepData();

            // In normal flow this runs on step 4, so it moves on to step 5. The completion branch
            // applies only if the skip is triggered on step 6.
            if (_currentStep < TotalSteps)
            {
                _currentStep++;
                AnimateStepTransition();
                UpdateUI();
            }
            else
            {
                CompleteOnboarding();
            }
        }
    }
}
