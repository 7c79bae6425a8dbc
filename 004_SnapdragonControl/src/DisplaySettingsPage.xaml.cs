/*
 * Keeps a settings page in step with the display settings model: it shows the supported features
 * as toggles and sliders, and writes each change the user makes back to a model property. Each
 * navigation asks the backend to refresh display info. The controls are filled only when the
 * controller raises DisplaySettingsInitComplete. Adaptive contrast (its dynamic toggle or a
 * nonzero slider level) conflicts with adaptive contrast visibility. Turning either one on while
 * the other is active shows a dialog: OK switches the other off, and Cancel reverts the change.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SnapdragonControl
{
    public sealed partial class DisplaySettingsPage : Page
    {
        /// <summary>
        /// True only while InitializeUI runs. Assigning IsOn, Maximum or Value raises the Toggled
        /// and ValueChanged handlers, and this flag makes them return at once instead of writing
        /// the same values back to the model.
        /// </summary>
        bool m_isInitializing = false;
        /// <summary>
        /// Set while the slider's conflict dialog is open, since only one dialog can be open at a
        /// time; slider steps taken meanwhile are not sent, and the value it ends on is.
        /// </summary>
        bool m_isConflictDialogOpen = false;

        public DisplaySettingsPage()
        {
            InitializeComponent();

            // The controls are built from the model in response to this event, not in the
            // constructor. Each time the event fires, InitializeUI runs again.
            Events.Controller.DisplaySettingsInitComplete += (o, args) =>
            {
                InitializeUI();
            };
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // This only requests a refresh. The controls change only when the
            // DisplaySettingsInitComplete handler calls InitializeUI.
            CoreBackendWrapper.CoreBackend.UpdateDisplayInfo();
        }

        private void InitializeUI()
        {
            m_isInitializing = true;

            // These record whether any feature in the category is supported. A category panel with
            // no supported feature is collapsed.
            bool Power = false;
            bool Brightness = false;

            var displaySettings = Models.Manager.DisplaySettingsModel;

            // Set text of power category label
            PowerPanelText.Text = displaySettings.DisplayType switch
            {
                DisplayType.OLED => Strings.DISPLAY_SETTINGS_POWER_TITLE + " " + Strings.DISPLAY_SETTINGS_FOR_OLED_PANELS,
                DisplayType.LCD => Strings.DISPLAY_SETTINGS_POWER_TITLE + " " + Strings.DISPLAY_SETTINGS_FOR_LCD_PANELS,
                _ => Strings.DISPLAY_SETTINGS_POWER_TITLE,
            };

            EdgeDimmingPanel.Visibility = displaySettings.IsEdgeDimmingSupported ? Visibility.Visible : Visibility.Collapsed;
            if (displaySettings.IsEdgeDimmingSupported)
            {
                // Maximum is set before Value so the level is not clamped to the old maximum. With
                // the slider's default Maximum of 100, a current level of 150 assigned first would
                // become 100.
                EdgeDimmingSlider.Maximum = displaySettings.EdgeDimmingMaxLevel;
                EdgeDimmingSystemDynamicToggle.IsOn = displaySettings.EdgeDimmingDynamicEnabled;
                EdgeDimmingSlider.Value = displaySettings.EdgeDimmingCurrentLevel;
                // While system dynamic control is on, the slider is shown but cannot be moved.
                UpdateFeatureSliderEnabled(EdgeDimmingSlider, displaySettings.EdgeDimmingDynamicEnabled);
                Power = true;
            }

            AdaptiveContrastPanel.Visibility = displaySettings.IsAdaptiveContrastSupported ? Visibility.Visible : Visibility.Collapsed;
            if (displaySettings.IsAdaptiveContrastSupported)
            {
                AdaptiveContrastSlider.Maximum = displaySettings.AdaptiveContrastMaxLevel;
                AdaptiveContrastSystemDynamicToggle.IsOn = displaySettings.AdaptiveContrastDynamicEnabled;
                AdaptiveContrastSlider.Value = displaySettings.AdaptiveContrastCurrentLevel;
                UpdateFeatureSliderEnabled(AdaptiveContrastSlider, displaySettings.AdaptiveContrastDynamicEnabled);
                Power = true;
            }

            PowerEfficientColorPanel.Visibility = displaySettings.IsPowerEfficientColorSupported ? Visibility.Visible : Visibility.Collapsed;
            if (displaySettings.IsPowerEfficientColorSupported)
            {
                PowerEfficientColorSlider.Maximum = displaySettings.PowerEfficientColorMaxLevel;
                PowerEfficientColorSystemDynamicToggle.IsOn = displaySettings.PowerEfficientColorDynamicEnabled;
                PowerEfficientColorSlider.Value = displaySettings.PowerEfficientColorCurrentLevel;
                UpdateFeatureSliderEnabled(PowerEfficientColorSlider, displaySettings.PowerEfficientColorDynamicEnabled);
                Power = true;
            }

            ContentAdaptiveBacklightPanel.Visibility = displaySettings.IsContentAdaptiveBacklightSupported ? Visibility.Visible : Visibility.Collapsed;
            if (displaySettings.IsContentAdaptiveBacklightSupported)
            {
                // Content adaptive backlight has only an on/off switch, so no slider range is set.
                ContentAdaptiveBacklightToggle.IsOn = displaySettings.LcdContentAdaptiveBacklight;
                Power = true;
            }

            AdaptiveContrastVisibilityPanel.Visibility = displaySettings.IsAdaptiveContrastVisibilitySupported ? Visibility.Visible : Visibility.Collapsed;
            if (displaySettings.IsAdaptiveContrastVisibilitySupported)
            {
                AdaptiveContrastVisibilityToggle.IsOn = displaySettings.AdaptiveContrastVisibility;
                // Adaptive contrast visibility is the only feature that makes the brightness panel
                // visible.
                Brightness = true;
            }

            PowerPanel.Visibility = Power ? Visibility.Visible : Visibility.Collapsed;
            BrightnessPanel.Visibility = Brightness ? Visibility.Visible : Visibility.Collapsed;

            // From here on, control changes come from the user and are sent to the model.
            m_isInitializing = false;
        }

        /// <summary>
        /// Returns Primary when OK is chosen. Cancel or dismissal gives another result, which every
        /// caller treats as refusal. XamlRoot ties the dialog to this page's window.
        /// </summary>
        private async Task<ContentDialogResult> ShowSettingsConflictDialogAsync(string message)
        {
            // Define the dialog
            var dialog = new ContentDialog
            {
                Title = Strings.DISPLAY_SETTINGS_CONFLICT,
                Content = message,
                PrimaryButtonText = Strings.OK,
                CloseButtonText = Strings.CANCEL,
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = this.XamlRoot
            };

            // Show the dialog and await the user's response
            ContentDialogResult response = await dialog.ShowAsync();

            return response;
        }

        private void UpdateFeatureSliderEnabled(Slider slider, bool systemDynamicOn)
        {
            // The level is editable only while system dynamic control is off.
            slider.IsEnabled = !systemDynamicOn;
        }

        private void EdgeDimmingSystemDynamicToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (sender is ToggleSwitch ts)
            {
                // Edge dimming has no conflicting setting, so the change is stored directly.
                Models.Manager.DisplaySettingsModel.EdgeDimmingDynamicEnabled = ts.IsOn;

                UpdateFeatureSliderEnabled(EdgeDimmingSlider, ts.IsOn);
            }
        }

        private async void AdaptiveContrastSystemDynamicToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (sender is ToggleSwitch ts)
            {
                // Give user warning before enabling
                if (ts.IsOn && AdaptiveContrastVisibilityToggle.IsOn)
                {
                    // A prompt appears only when turning dynamic mode on while visibility is on.
                    // Turning it off never conflicts.
                    ContentDialogResult result = await ShowSettingsConflictDialogAsync(Strings.DISPLAY_SETTINGS_CONFLICT_ADAPTIVE_CONTRAST_POWER);
                    if (result == ContentDialogResult.Primary)
                    {
                        // This raises the visibility toggle's handler. With IsOn false, that
                        // handler skips its own dialog and stores false in the model.
                        AdaptiveContrastVisibilityToggle.IsOn = false;
                    }
                    else
                    {
                        // Don't enable, and restore UI
                        ts.IsOn = false;
                        // Resetting IsOn re-enters this handler with IsOn false, which skips the
                        // dialog and stores false, so this call stores nothing.
                        return;
                    }
                }

                Models.Manager.DisplaySettingsModel.AdaptiveContrastDynamicEnabled = ts.IsOn;

                // This runs after a conflict is resolved, so turning dynamic mode on also locks
                // the slider.
                UpdateFeatureSliderEnabled(AdaptiveContrastSlider, ts.IsOn);
            }
        }

        private void PowerEfficientColorSystemDynamicToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (sender is ToggleSwitch ts)
            {
                // Like edge dimming, this toggle has no conflict check.
                Models.Manager.DisplaySettingsModel.PowerEfficientColorDynamicEnabled = ts.IsOn;

                UpdateFeatureSliderEnabled(PowerEfficientColorSlider, ts.IsOn);
            }
        }

        private void EdgeDimmingSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            // The cast drops any fraction, so 3.7 is stored as 3.
            Models.Manager.DisplaySettingsModel.EdgeDimmingCurrentLevel = (UInt32)e.NewValue;
        }

        private async void AdaptiveContrastSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            // A level of 0 never conflicts, so moving the slider to 0 is stored without a prompt.
            if (e.NewValue > 0 && AdaptiveContrastVisibilityToggle.IsOn)
            {
                if (m_isConflictDialogOpen)
                {
                    // This step is dropped. The write at the end reads the slider's live value, so
                    // the position it reaches after the dialog closes is what gets stored.
                    return;
                }
                m_isConflictDialogOpen = true;
                ContentDialogResult result = await ShowSettingsConflictDialogAsync(Strings.DISPLAY_SETTINGS_CONFLICT_ADAPTIVE_CONTRAST_POWER);
                m_isConflictDialogOpen = false;
                if (result == ContentDialogResult.Primary)
                {
                    AdaptiveContrastVisibilityToggle.IsOn = false;
                }
                else
                {
                    // Don't enable, and restore UI
                    AdaptiveContrastSlider.Value = e.OldValue;
                    // Setting Value raises this handler again with the old level. When that level
                    // is 0, the nested call stores 0 without a prompt.
                    return;
                }
            }

            // Reads the slider rather than e.NewValue, because after the await the slider may have
            // moved on from the value that opened the dialog.
            Models.Manager.DisplaySettingsModel.AdaptiveContrastCurrentLevel = (UInt32)AdaptiveContrastSlider.Value;
        }

        private void PowerEfficientColorSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            // Truncated like the other sliders. There is no conflict check here.
            Models.Manager.DisplaySettingsModel.PowerEfficientColorCurrentLevel = (UInt32)e.NewValue;
        }

        private void ContentAdaptiveBacklightToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (sender is ToggleSwitch ts)
            {
                // The model property is LCD-specific, while the panel's visibility depends only on
                // the supported flag.
                Models.Manager.DisplaySettingsModel.LcdContentAdaptiveBacklight = ts.IsOn;
            }
        }

        private async void AdaptiveContrastVisibilityToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (sender is ToggleSwitch ts)
            {
                // Only turning visibility on can conflict. Turning it off is stored straight away.
                if (ts.IsOn)
                {
                    // Give user warning before enabling
                    if (AdaptiveContrastSystemDynamicToggle.IsOn || AdaptiveContrastSlider.Value > 0)
                    {
                        // Either dynamic adaptive contrast or any nonzero manual level counts as a
                        // conflict.
                        ContentDialogResult result = await ShowSettingsConflictDialogAsync(Strings.DISPLAY_SETTINGS_CONFLICT_ADAPTIVE_CONTRAST_VISIBILITY);
                        if (result == ContentDialogResult.Primary)
                        {
                            // Each assignment raises its own handler. The dynamic toggle stores
                            // false and re-enables the slider. The slider, now at 0, stores 0
                            // without a prompt because a level of 0 never conflicts.
                            AdaptiveContrastSystemDynamicToggle.IsOn = false;
                            AdaptiveContrastSlider.Value = 0;
                        }
                        else
                        {
                            // Don't enable, and restore UI
                            ts.IsOn = false;
                            // The reset re-enters this handler with IsOn false, which stores
                            // false. This call then stops without writing.
                            return;
                        }
                    }
                }

                // Reached after any conflict has been resolved, or when turning visibility off.
                Models.Manager.DisplaySettingsModel.AdaptiveContrastVisibility = ts.IsOn;
            }
        }
    }
}
