using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SnapdragonControl
{
    public class UserPreferenceModel
    {
        /// <summary>
        /// User preferences
        /// </summary>
        public enum UserPreference
        {
            Theme,                  // Application theme
            Games,                  // Games passed to CLI
            UpdateRegistry,         // Update select games to DB (bool)
            DriverDetails,          // Driver installation details (please see GoToDetailsCommand() )
            AppDetails,             // Description of driver in the UI
            UserAcceptedEULA,       // Flag to determine if the user has viewed and accepted the EULA
            InitialLaunchTime,      // Store the initial launch of the app
            UserAcceptedAnalytics,  // Flag to determine if the user has opted-in for the analytics that we collect
            AppCloseTelemetry,      // Indicates whether app close telemetry has been recorded
            ChooseExeApps,          // Apps chosen by the user to optimize with CLI
            // For Advanced View Categories
            UniversalGraphicsSettings,
            CheckEarlyReleaseGPUDriver,
            DisplaySettings,
            NPUDriverDetails, // AppDetails for the NPU Driver
            CheckEarlyReleaseNPUDriver,
            NavigationPaneExpanded, // Track the state of the navigation pane (expanded or collapsed)
        };

        public static readonly string DefaultUserPreferenceLocation = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Talvavan", "SnapdragonControlPanel");

        /// <summary>
        /// This field depends on the const UserPreferenceFileName, which is a compile-time
        /// constant, so declaring it after this line is safe.
        /// </summary>
        public static readonly string DefaultUserPreferenceFilePath = Path.Combine(DefaultUserPreferenceLocation, UserPreferenceFileName);

        /// <summary>
        /// Used only when a key is absent from the file. Values returned from here are never
        /// written to disk until that key is recorded.
        /// </summary>
        public static readonly IReadOnlyDictionary<UserPreference, string> DefaultValues = new Dictionary<UserPreference, string>
        {
            { UserPreference.Theme, ApplicationTheme.Dark.ToString() }
        };

        public const string UserPreferenceFileName = "SnapdragonControlPanel.pref";
        private Dictionary<UserPreference, string> m_UserPreferencesDictionary = new Dictionary<UserPreference, string>();
        private readonly object m_userPreferenceFileLock = new object();

        public readonly string UserPreferenceFilePath;


        /// <summary>
        /// Lets a caller supply the preference file lines, for example from memory, instead of
        /// reading the file from disk.
        /// </summary>
        public delegate IEnumerable<string> UserPreferenceFileReader(string preferenceFilePath);

        public UserPreferenceModel(UserPreferenceFileReader settingsFileReader)
        {
            UserPreferenceFilePath = Path.Combine(DefaultUserPreferenceLocation, UserPreferenceFileName);

            var preferenceText = settingsFileReader(UserPreferenceFilePath);
            LoadSettings(preferenceText);
        }

        public UserPreferenceModel()
            : this(TryReadPreferenceFile)
        {
        }

        private static IEnumerable<string> TryReadPreferenceFile(string prefFilePath)
        {
            if (File.Exists(prefFilePath))
            {
                // File.ReadLines is lazy, so the file is opened and read while LoadSettings
                // enumerates the lines.
                return (File.ReadLines(prefFilePath));
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Takes a line by line read from the user preference file.
        /// Populates UserPreferenceDictionary with the values.
        /// </summary>
        /// <param name="textLines"> file contents by lines.</param>
        private void LoadSettings(IEnumerable<string> textLines)
        {
            // Clear the dictionary as we are about to reload it
            m_UserPreferencesDictionary.Clear();

            foreach (string line in textLines)
            {
                // Lines are split on every '='. A value that itself contains '=' gives more than
                // two parts, and that line is dropped.
                string[] parts = line.Split('=');
                if (parts.Length == 2)
                {
                    try
                    {
                        // Enum.Parse also accepts numeric names such as "3", and undefined numbers
                        // are stored as well. Unknown names throw ArgumentException, which is
                        // ignored. If a key appears twice, the later line wins.
                        var pref = (UserPreference)Enum.Parse(typeof(UserPreference), parts[0]);
                        m_UserPreferencesDictionary[pref] = parts[1];
                    }
                    catch (ArgumentException)
                    {
                        // Invalid UserPreference variable type found in file, ignore it
                    }
                }
            }
        }


        /// <summary>
        /// Rewrites the whole file with every key in memory, one "Name=value" line each. Keys that
        /// only have a default are not written.
        /// </summary>
        private void RecordSettings(Func<string, TextWriter> textWriterFactory)
        {
            // The lock covers only the file write. The dictionary update in RecordSetting happens
            // before the lock is taken.
            lock (m_userPreferenceFileLock)
            {
                using TextWriter txtWriter = textWriterFactory(UserPreferenceFilePath);

                foreach (var preference in m_UserPreferencesDictionary.Keys)
                {
                    var preferenceValue = m_UserPreferencesDictionary[preference];
                    txtWriter.WriteLine(preference.ToString() + "=" + preferenceValue);
                }

                // If a WriteLine throws, the using declaration still closes the writer.
                txtWriter.Close();
            }
        }

        /**
         * Retrieve the current setting
         */
        public string RetrieveSetting(UserPreference setting)
        {
            if (m_UserPreferencesDictionary.ContainsKey(setting))
            {
                return m_UserPreferencesDictionary[setting];
            }

            if (DefaultValues.TryGetValue(setting, out var value))
            {
                return value;
            }
            
            // Keys with neither a stored value nor a default return "" rather than null.
            return "";
        }

        /**
         * Record the current settings to disk
         */
        public void RecordSetting(UserPreference variable, string setting, Func<string, TextWriter> textWriterFactory)
        {
            m_UserPreferencesDictionary[variable] = setting;
            RecordSettings(textWriterFactory);
        }

        /// <summary>
        /// Record the current settings to disk using a default file factory.
        /// </summary>
        /// <param name="variable">variable to be recorded.</param>
        /// <param name="setting">setting value associated to he variable to be recorded.</param>
        public void RecordSetting(UserPreference variable, string setting)
        {
            RecordSetting(variable, setting,
                path =>
                {
                    string folderName = Path.GetDirectoryName(path);
                    if (!Directory.Exists(folderName))
                    {
                        Directory.CreateDirectory(folderName);
                    }
                    // File.CreateText truncates any existing file before the settings are written
                    // again.
                    return File.CreateText(path);
                });
        }
    }
}
