/*
 * Fills the theme combo with the ApplicationTheme names and preselects the stored theme
 * preference.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;

namespace SnapdragonControl
{
    public sealed partial class PreferencesPage : Page
    {
        public PreferencesPage()
        {
            this.InitializeComponent();

            ThemeCombo.Type = ComboSetting.SettingType.UserPreference;
            ThemeCombo.Items = Enum.GetNames(typeof(Microsoft.UI.Xaml.ApplicationTheme)).ToList();

            var selectedTheme = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);

            if (Enum.TryParse(typeof(Microsoft.UI.Xaml.ApplicationTheme), selectedTheme, out var parsedTheme))
            {
                // The enum value works as an index because GetNames lists names in value order
                // (Light 0, Dark 1); an unparsable stored value leaves Current unset.
                ThemeCombo.Current = (int)parsedTheme;
            }
        }
    }
}
