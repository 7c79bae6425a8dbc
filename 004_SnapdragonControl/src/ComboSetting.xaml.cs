/*
 * Shows one named setting as a combo box and, for the frame rate cap setting, adds a flyout of
 * radio buttons for universal, application default or a custom FPS typed into a text box. User
 * input moves through the selection, radio button and text box handlers into Value, FpsMode and
 * Fps. Each change ends in RaiseSettingChanged, which publishes the title, a normalized value and
 * the setting type on Events.View.SettingChanged. A setting counts as the frame rate cap only when
 * Title equals a localized string, so Title must be set before the control loads. The theme
 * follows the preferences model when the control loads and on every theme change event.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Windows.ApplicationModel.Resources;
using Newtonsoft.Json;
using SnapdragonControl.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.UI;
using Windows.UI.ViewManagement;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SnapdragonControl
{
    // Settings Control
    public sealed partial class ComboSetting : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        // Enum for FPS mode types
        public enum FpsModeType
        {
            Universal,
            Default,
            Custom
        }

        // Enum for the kind of setting
        public enum SettingType
        {
            GameSetting,
            UniversalSetting,
            UserPreference
        }

        // Private backing fields
        private int _fps = 60;
        /// <summary>
        /// Starts as Universal, the enum's zero member, until something assigns a mode.
        /// </summary>
        private FpsModeType _fpsMode;
        private string _usageTip = "";
        private string _value;

        // Helper for property change notification
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Title property
        public string Title { get; set; }

        // FPS property with custom logic
        public int Fps
        {
            get => _fps;
            set
            {
                // When the setting is not the frame rate cap, the assigned value is dropped.
                if (IsFrameRateCap)
                {
                    // Adjust value to nearest multiple of 5 within bounds
                    int v = (int)(Math.Round(Math.Clamp(value, 30, 90) / 5.0, MidpointRounding.AwayFromZero) * 5);
                    _fps = v;
                    // RaiseSettingChanged sends this number only in Custom mode; in other modes it
                    // sends a mode string instead.
                    RaiseSettingChanged(_fps.ToString());
                    Bindings.Update();
                }
            }
        }

        // FPS Mode Label
        public string FpsModeLabel
        {
            get
            {
                // Outside Custom mode this is just the raw Value.
                return IsFpsCustom ? Strings.CUSTOM : Value;
            }
        }

        // Selected index property
        public int SelectedIndex { set { Combo.SelectedIndex = value; } }

        // Tooltip for usage guidance
        public string UsageTip
        {
            get => _usageTip;
            // Null becomes empty, so CheckAndShowInfoIcon's emptiness test still works.
            set { _usageTip = value ?? ""; }
        }

        // Indicates if the setting is a frame rate cap
        public bool IsFrameRateCap => Title == Strings.FRAME_RATE_CAP;

        // FPS mode property with notification
        public FpsModeType FpsMode
        {
            get => _fpsMode;
            set
            {
                // Reassigning the same mode raises nothing, so the Value setter can reassign modes
                // without repeating events.
                if (_fpsMode != value)
                {
                    _fpsMode = value;
                    UpdateFpsUI();
                    // The empty string makes RaiseSettingChanged send Fps in Custom mode or
                    // APPLICATION_DEFAULT in Default mode.
                    RaiseSettingChanged(value == FpsModeType.Universal ? Strings.UNIVERSAL_SETTING : "");
                    Bindings.Update();
                }
            }
        }

        // Boolean helpers for FPS mode
        public bool IsFpsUniversal => _fpsMode == FpsModeType.Universal;
        public bool IsFpsCustom => _fpsMode == FpsModeType.Custom;
        public bool IsFpsDefault => _fpsMode == FpsModeType.Default;

        // Value property with logic for FPS mode detection
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                // _value is stored first, so detection is skipped in Custom mode and also when the
                // new value is itself the custom label.
                if (IsFrameRateCap && FpsModeLabel != Strings.CUSTOM)
                {
                    if (value.StartsWith(Strings.UNIVERSAL_SETTING))
                    {
                        FpsMode = FpsModeType.Universal;
                    }
                    else if (value == Strings.APPLICATION_DEFAULT)
                    {
                        FpsMode = FpsModeType.Default;
                    }
                    else
                    {
                        FpsMode = FpsModeType.Custom;
                    }

                    // For example, "45 fps" parses 45 and sets Fps to 45, while "62 fps" is stored
                    // as 60; the Fps setter raises its own event.
                    if (IsFpsCustom && int.TryParse(value.Split(' ')[0], out int customFps))
                    {
                        Fps = customFps;
                    }
                }
            }
        }

        // Current selected index
        public int Current { get; set; } = -1;

        // List of items for ComboBox
        public List<string> Items { get; set; } = [];

        // Type of the setting
        public SettingType Type { get; set; } = SettingType.UserPreference;

        // Constructor
        public ComboSetting()
        {
            InitializeComponent();
            // The bindings in the markup resolve against this control itself.
            DataContext = this;

            Loaded += (s, e) =>
            {
                Setting.RequestedTheme = Models.Manager.PreferencesModel.Theme;
                if (IsFrameRateCap)
                {
                    if (Type == SettingType.UniversalSetting)
                    {
                        // A setting of type UniversalSetting gets no universal radio button.
                        FpsStackPanel.Children.Remove(FpsUniversal);
                    }
                    UpdateFpsUI();

                    // Picks a starting value only when none was supplied: "60 fps" when the mode
                    // is already Custom, the item at Current when that index is valid, or else the
                    // universal label.
                    if (string.IsNullOrEmpty(Value))
                    {
                        if (IsFpsCustom)
                        {
                            Value = $"{Fps} fps";
                        }
                        else if (Current >= 0 && Current < Items.Count)
                        {
                            Value = Items[Current];
                        }
                        else
                        {
                            // Mode detection then sees Universal, which is the default mode, so no
                            // change event is raised.
                            Value = Strings.UNIVERSAL_SETTING;
                        }
                    }
                }
                else
                {
                    if (Current >= 0 && Current < Items.Count && string.IsNullOrEmpty(Value))
                    {
                        Value = Items[Current];
                    }
                }
            };

            // Subscribe to theme change events
            Events.Controller.SendThemeChange += (sender, args) =>
            {
                Setting.RequestedTheme = Models.Manager.PreferencesModel.Theme;
            };
        }

        // ComboBox selection change handler
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // The first added item becomes the value, and a non-string item yields null. The
                // Value setter may already have raised events through FpsMode or Fps before this
                // extra notification.
                var value = e.AddedItems[0] as string;
                Value = value;
                RaiseSettingChanged(value);
            }
        }

        // Initialize ComboBoxEx width after loading
        private void Combo_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBoxEx comboBoxEx)
            {
                // Stores the width measured after layout on ComboBoxEx for its own use.
                comboBoxEx.CachedWidth = comboBoxEx.ActualWidth;
            }
        }

        // Show or hide the info icon based on tooltip availability
        public void CheckAndShowInfoIcon(Visibility visibility)
        {
            // The requested visibility applies only when a usage tip exists; otherwise the icon
            // stays collapsed.
            InfoIcon.Visibility = string.IsNullOrEmpty(UsageTip) ? Visibility.Collapsed : visibility;
        }

        // RadioButton checked handler
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton && radioButton != null && radioButton.Content != null)
            {
                var content = radioButton.Content.ToString();
                if (content == Strings.CUSTOM)
                {
                    // Sets the backing field directly, bypassing FpsMode's setter and its event;
                    // the single event comes from RaiseSettingChanged below.
                    _fpsMode = FpsModeType.Custom;
                    Current = -1;
                }
                else if (content.StartsWith(Strings.UNIVERSAL_SETTING))
                {
                    _fpsMode = FpsModeType.Universal;
                    // FindIndex returns -1 when no item matches, and the guard below then leaves
                    // Value unchanged.
                    Current = Items.FindIndex(s => s.StartsWith(Strings.UNIVERSAL_SETTING));
                }
                else
                {
                    _fpsMode = FpsModeType.Default;
                    Current = Items.FindIndex(s => s == Strings.APPLICATION_DEFAULT);
                }

                RaiseSettingChanged(content);

                if (IsFpsCustom)
                {
                    // With the mode already Custom, the Value setter skips mode detection, so this
                    // label does not reset Fps.
                    Value = Strings.CUSTOM;
                }
                else if (Current >= 0 && Current < Items.Count)
                {
                    Value = Items[Current];
                }

                Bindings.Update();
                // Shows the custom FPS panel only in Custom mode, because the mode was changed
                // without going through the FpsMode setter.
                UpdateFpsUI();

                FpsFlyout.Hide(); // Close flyout after selection
            }
        }

        // Update the UI based on FPS mode
        private void UpdateFpsUI()
        {
            FrameRatePanel.Visibility = IsFpsCustom ? Visibility.Visible : Visibility.Collapsed;
        }

        // Raise an event when the setting changes
        private void RaiseSettingChanged(string value)
        {
            // For the frame rate cap, Custom sends the number (for example "65"), a value starting
            // with the universal label passes through, and anything else becomes
            // APPLICATION_DEFAULT. Other settings send the value unchanged.
            string sendValue;
            if (IsFrameRateCap)
            {
                if (IsFpsCustom)
                {
                    sendValue = Fps.ToString();
                }
                else if (value.StartsWith(Strings.UNIVERSAL_SETTING))
                {
                    sendValue = value;
                }
                else
                {
                    sendValue = Strings.APPLICATION_DEFAULT;
                }
            }
            else
            {
                sendValue = value;
            }

            Events.View.SettingChanged?.Invoke(this, new Events.SettingArgs
            {
                Name = Title,
                Value = sendValue,
                Type = Type
            });
        }

        // Ensure FpsTextBox has valid content when losing focus
        private void FpsTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(FpsTextBox.Text))
            {
                // Restores the last accepted Fps so the box never stays blank; this handler does
                // not apply typed text to Fps.
                FpsTextBox.Text = Fps.ToString();
            }
        }

        // Allow only numeric text input in FpsTextBox
        private void FpsTextBox_BeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
        {
            string newText = args.NewText;
            // Empty text is allowed so the box can be cleared; int.TryParse also accepts a sign or
            // surrounding spaces, and rejects numbers beyond the int range.
            args.Cancel = !string.IsNullOrEmpty(newText) && !int.TryParse(newText, out int _);
        }
    }
}
