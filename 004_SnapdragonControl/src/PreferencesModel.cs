/*
 * Exposes the app's stored user preferences, its package version and its first-launch time, and
 * hands all storage to a UserPreferenceModel that reads and writes a preference file. The
 * constructor subscribes to view setting changes, which save theme and analytics choices, and to
 * core initialization, when the version is read from the package manifest. On the first run that
 * finds no launch time stored, the constructor also records one. Theme turns the stored string
 * into an ElementTheme.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;
using Windows.Storage;
using System.IO;
using System.Runtime.CompilerServices;
using Windows.System;
using Windows.Foundation;

namespace SnapdragonControl
{
    public class PreferencesModel
    {
        /// <summary>
        /// Holds the loaded preferences; every read and write in this class goes through it, and
        /// each write rewrites the whole file.
        /// </summary>
        private UserPreferenceModel m_userPreferenceSettings;
        public readonly string Licenses;
        public string Version = null;
        public readonly string InitialLaunchTime;
        public PreferencesModel()
        {
            m_userPreferenceSettings = new UserPreferenceModel();
            Licenses = "© 2026 Talvavan Technologies, Inc. All rights reserved.";

            Events.View.SettingChanged += delegate (object o, Events.SettingArgs args)
            {
                if (args.Type == ComboSetting.SettingType.UserPreference)
                {
                    if (args.Name == Strings.THEME)
                    {
                        RecordSetting(UserPreferenceModel.UserPreference.Theme, args.Value.ToString());
                        // Raised after the setting is recorded, so a handler that reads Theme
                        // already gets the new value.
                        Events.Controller.SendThemeChange?.Invoke(this, EventArgs.Empty);
                    }
                    if (args.Name == Strings.ANALYTICS)
                    {
                        RecordSetting(UserPreferenceModel.UserPreference.UserAcceptedAnalytics, args.Value.ToString());
                    }
                }
            };

            // Version stays null until this runs; Result blocks the raising thread until the
            // manifest has been read, and the ConfigureAwait(false) calls inside RetrieveVersion
            // keep their continuations from needing that thread.
            Events.Core.Initialized += delegate (object o, EventArgs e)
            {
                Version = RetrieveVersion().Result;
            };

            InitialLaunchTime = RetrieveSetting(UserPreferenceModel.UserPreference.InitialLaunchTime);
            if (string.IsNullOrEmpty(InitialLaunchTime))
            {
                // Runs only when no launch time is stored, so the first value is written once and
                // kept on later launches. The time is UTC in ISO 8601, as the Z says.
                InitialLaunchTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
                RecordSetting(UserPreferenceModel.UserPreference.InitialLaunchTime, InitialLaunchTime);
            }
        }
        public async Task<string> RetrieveVersion()
        {
            try
            {
                StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///AppxManifest.xml")).AsTask().ConfigureAwait(false);
                using (Stream stream = await file.OpenStreamForReadAsync().ConfigureAwait(false))
                {
                    System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
                    reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    reader.MoveToContent();
                    // Moves to the first descendant Identity element; if none is found,
                    // GetAttribute returns null and the Substring below throws, which the catch
                    // turns into an empty string.
                    reader.ReadToDescendant("Identity");
                    string tmp = reader.GetAttribute("Version");

                    return tmp.Substring(0, tmp.Length - 2);
                }
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Unable to read build version: " + ex.Message);
                return ("");
            }
        }

        /**
         * Retrieve the current setting
         */
        public string RetrieveSetting(UserPreferenceModel.UserPreference setting)
        {
            return m_userPreferenceSettings.RetrieveSetting(setting);
        }

        /**
         * Record the current settings to disk
         */
        public void RecordSetting(UserPreferenceModel.UserPreference variable, string setting)
        {
            m_userPreferenceSettings.RecordSetting(variable, setting);
        }

        public bool AnalyticsEnabled
        {
            get
            {
                return false;
            }
        }
        public bool AnalyticsPreferenceAvailable
        {
            get { return true; }  // this currently is always true
        }

        public ElementTheme Theme
        {
            get
            {
                string setting = RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                // A stored Dark, the default that UserPreferenceModel supplies when nothing is
                // saved, parses to ElementTheme.Dark; an empty or unknown string falls back to
                // ElementTheme.Default.
                if (Enum.TryParse(typeof(ElementTheme), setting, out object result))
                {
                    return (ElementTheme)result;
                }
                return ElementTheme.Default;
            }
        }
    }
}
