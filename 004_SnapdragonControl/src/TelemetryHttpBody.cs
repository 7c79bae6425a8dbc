/*
 * Builds the request body for one telemetry event as a tree of objects. The top level holds
 * metadata and an identity query that are the same for every event, plus a one-item events list
 * whose only entry wraps an Xdm record. Xdm picks an event-type string from the ACPTelemetryEvents
 * value, then passes that value and the untyped args to Experience, Web and Talvavan. Each of
 * those switches on the event again and casts args to the type that event expects. Most values are
 * read from Models.Manager and the system clock inside the constructors, so a body records the
 * app's state at the moment it is created. Every member is a get-only property assigned once in a
 * constructor.
 */
using Microsoft.Windows.AppLifecycle;
using Microsoft.Win32;
using Microsoft.Windows.Storage.Pickers;
using Microsoft.Windows.AppNotifications;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Windowing;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using static System.Net.Mime.MediaTypeNames;
using Application = Microsoft.UI.Xaml.Application;
using Windows.Media.Capture;
using System.Text.Json;
using static System.Collections.Specialized.BitVector32;
using System.Text.Json.Serialization;

namespace SnapdragonControl
{
    /// <summary>
    /// Top-level body for one event. Only the events list depends on the constructor arguments;
    /// Meta and Query come out the same each time. The properties can't be reassigned after
    /// construction, but the list and dictionaries they hold can still be changed by anyone holding
    /// the object.
    /// </summary>
    public class TelemetryHttpBody
    {
        public Meta meta { get; }
        public Query query { get; }
        /// <summary>
        /// Typed as List&lt;Object&gt; so that its single item can be a plain dictionary keyed
        /// "xdm" rather than a named class.
        /// </summary>
        public List<Object> events { get; }

        /// <summary>
        /// args must match the event: DriverInfoArgs for DriverCheckForUpdate,
        /// DriverInstallStatusArgs for DriverUpdate, AppInfoArgs for ACPCheckForUpdate,
        /// AppInstallStatus for ACPUpdate, GameCover for AppProfileCreate and CloseAppArgs for
        /// ACPClose. ACPLaunch and ScreenView never read args. All model queries made by the nested
        /// constructors run here, synchronously, on the calling thread.
        /// </summary>
        public TelemetryHttpBody(ACPTelemetryEvents acpEvent, Object args)
        {
            meta = new Meta();
            query = new Query();
            events = new List<Object>();
            // Each body carries exactly one event, and the dictionary around it has the single key
            // "xdm".
            events.Add(new Dictionary<string, Object>
            {
                { "xdm", new Xdm(acpEvent, args) }
            });
        }   
        
        /// <summary>
        /// Holds the same content for every event: an empty overrides map and a state map with two
        /// fixed entries.
        /// </summary>
        public class Meta
        {
            public Dictionary<string, Object> configOverrides { get; }
            public Dictionary<string, Object> state { get; }

            public Meta()
            {
                // Starts empty, and nothing in this file adds to it.
                configOverrides = new Dictionary<string, Object>()
                {
                };
                // Both entries are literals. cookiesEnabled is stored as the boolean true, not as
                // a string.
                state = new Dictionary<string, Object>()
                {
                    {"domain", "vendor.example"},
                    {"cookiesEnabled", true}
                };
            }
        }

        /// <summary>
        /// One event record. Its parts are built in the order eventType, identityMap, _experience,
        /// web, timestamp, _talvavan. Every model call made by Experience and Web therefore
        /// finishes before the timestamp is read, and Talvavan's calls run after it.
        /// </summary>
        public class Xdm
        {
            /// <summary>
            /// One of five literal strings, or null when the event value is not handled.
            /// </summary>
            public string eventType { get; }
            public IdentityMap identityMap { get; }
            public Experience _experience { get; }
            public Web web { get; }
            public string timestamp { get; }
            public Talvavan _talvavan { get; }
            public Xdm(ACPTelemetryEvents acpEvent, Object args)
            {
                // Four update-related events share the generic interaction type. Inside the body
                // they are told apart only by the label and detail strings in WebInteraction and
                // the eVar21 and eVar22 strings in Analytics, because all four also share the
                // event9 key.
                switch (acpEvent)
                {
                    case ACPTelemetryEvents.ACPLaunch:
                        eventType = "app.launch";
                        break;
                    case ACPTelemetryEvents.ScreenView:
                        eventType = "app.screenViews";
                        break;
                    case ACPTelemetryEvents.DriverCheckForUpdate:
                    case ACPTelemetryEvents.DriverUpdate:
                    case ACPTelemetryEvents.ACPCheckForUpdate:
                    case ACPTelemetryEvents.ACPUpdate:
                        eventType = "app.interaction";
                        break;
                    case ACPTelemetryEvents.AppProfileCreate:
                        eventType = "app.createProfile";
                        break;
                    case ACPTelemetryEvents.ACPClose:
                        eventType = "app.close";
                        break;
                    // An unhandled value leaves eventType null and only logs, so construction
                    // carries on. Analytics, Web and Talvavan each have their own default branch
                    // that logs as well, so one unknown value produces four error log entries and
                    // a body with several null parts.
                    default:
                        Logger.Get.Error("Unknown event Type processed in Xdm object " + acpEvent.ToString());
                        break;
                }

                identityMap = new IdentityMap();
                // Experience, Web and Talvavan each read args on their own. A wrong args type
                // fails in the first of them that casts it, which is Experience.
                _experience = new Experience(acpEvent, args);
                web = new Web(acpEvent, args);
                // ISO 8601 in UTC, whatever the machine's time zone and culture. Example:
                // "2024-05-01T14:05:09.123Z".
                timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
                // _talvavan does not read anything from _experience. It recomputes most of the
                // same values through its own calls to the models and to args.
                _talvavan = new Talvavan(acpEvent, args);
            }

            /// <summary>
            /// Tags the event with this device's hash as the primary, authenticated identity. The
            /// same hash also appears in Talvavan.Identities.deviceId.
            /// </summary>
            public class IdentityMap
            {
                /// <summary>
                /// A list holding one dictionary of three entries. The Object value type lets the
                /// boolean primary flag sit in the same map as the strings.
                /// </summary>
                public List<Object> appDeviceId { get; }

                public IdentityMap()
                {
                    appDeviceId = new List<Object>();
                    appDeviceId.Add(
                        new Dictionary<string, Object>
                        {
                            {"authenticatedState", "authenticated"},
                            {"id", TelemetryUtils.GetUniqueHash()},
                            {"primary", true},
                        }
                    );
                }
            }

            /// <summary>
            /// Only a wrapper. Its single property is an Analytics built from the same event value
            /// and args.
            /// </summary>
            public class Experience
            {
                public Analytics analytics { get; }

                public Experience(ACPTelemetryEvents acpEvent, Object args)
                {
                    analytics = new Analytics(acpEvent, args);
                }

                public class Analytics
                {
                    /// <summary>
                    /// Maps an event key to an Event counter. Most cases hold one key and
                    /// ScreenView holds two. The property stays null for an unhandled event.
                    /// </summary>
                    public Dictionary<string, Object> event1to100 { get; }
                    /// <summary>
                    /// When set, it always has exactly two keys, "eVars" and "props", whose value
                    /// types differ from event to event.
                    /// </summary>
                    public Dictionary<string, Object> customDimensions { get; }

                    public Analytics(ACPTelemetryEvents acpEvent, Object args)
                    {
                        // Each case pairs one Event key with an eVars class and a props class.
                        // Only the eVars constructors of the last six cases take args. Every props
                        // class is built from constants and the user agent, and in ScreenView's
                        // case also the theme setting.
                        switch (acpEvent)
                        {
                            case ACPTelemetryEvents.ACPLaunch:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event19", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new LaunchACPEventEvars()},
                                    {"props", new LaunchACPEventProps()}                                
                                };
                                break;
                            case ACPTelemetryEvents.ScreenView:
                                // ScreenView counts two events: event1 with the default value 1,
                                // and event66 with an explicit value of 0.
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event1", new Event("")},
                                    {"event66", new Event("" , 0)}
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new ScreenViewEventEvars()},
                                    {"props", new ScreenViewEventProps()}
                                };
                                break;
                            // The four update cases all use event9, so event1to100 is identical
                            // across them and only customDimensions differs.
                            case ACPTelemetryEvents.DriverCheckForUpdate:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event9", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new DriverCheckForUpdateEventEvars(args)},
                                    {"props", new DriverCheckForUpdateEventProps()}
                                };
                                break;
                            case ACPTelemetryEvents.DriverUpdate:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event9", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new DriverUpdateEvars(args)},
                                    {"props", new DriverUpdateProps()}
                                };
                                break;
                            case ACPTelemetryEvents.ACPCheckForUpdate:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event9", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new AppCheckForUpdateEventEvars(args)},
                                    {"props", new AppCheckForUpdateEventProps()}
                                };
                                break;
                            case ACPTelemetryEvents.ACPUpdate:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event9", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new AppUpdateEventEvars(args)},
                                    {"props", new AppUpdateEventProps()}
                                };
                                break;
                            case ACPTelemetryEvents.AppProfileCreate:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event21", new Event("")},
                                };
                                // The eVars constructor receives args as a GameCover. The props
                                // constructor takes nothing, as in every case.
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new ProfileCreateEvars(args)},
                                    {"props", new ProfileCreateProps()}
                                };
                                break;
                            case ACPTelemetryEvents.ACPClose:
                                event1to100 = new Dictionary<string, Object>
                                {
                                    {"event20", new Event("")},
                                };
                                customDimensions = new Dictionary<string, Object>
                                {
                                    {"eVars", new AppCloseEventEvars(args)},
                                    {"props", new AppCloseEventProps()}
                                };
                                break;
                            // Both dictionaries stay null, so a serialized body would show no
                            // analytics data for this event.
                            default:
                                Logger.Get.Error("Unknown event Type processed in Analytics object " + acpEvent.ToString());
                                break;
                        }
                    }

                    /// <summary>
                    /// A counter entry. value defaults to 1, and every caller in this file passes
                    /// an empty id.
                    /// </summary>
                    public class Event
                    {
                        public string id { get; }
                        public int value { get; }

                        public Event(string _id = "", int _value = 1)
                        {
                            id = _id;
                            value = _value;
                        }
                    }

                    /// <summary>
                    /// Launch snapshot. Talvavan builds the same values again for its ACPLaunch
                    /// case, so any format change must be made in both places.
                    /// </summary>
                    public class LaunchACPEventEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar38 { get; }
                        /// <summary>
                        /// Holds PreferencesModel.InitialLaunchTime unchanged. Talvavan sends the
                        /// same value again under the key acpInstallTimestamp.
                        /// </summary>
                        public string eVar100 { get; }
                        /// <summary>
                        /// Five values joined by "|", in the same order as Talvavan's
                        /// appLaunchInfo.
                        /// </summary>
                        public string eVar101 { get; }
                        public string eVar102 { get; }

                        public LaunchACPEventEvars()
                        {
                            string driverVersion = Models.Manager.DriverUpdateModel.GetInstalledDriverVersion();
                            string acpVersion = Models.Manager.AppUpdateModel.GetInstalledAppVersion();
                            // One less than the GameCovers count. Four covers give 3, and an empty
                            // list gives -1, which is sent as "-1" without any check.
                            int added_profiles_count = Models.Manager.GameModel.GameCovers.Count - 1;
                            string isSteamInstalled = Models.Manager.PackageModel.IsSteamInstalled ? "Yes" : "No";
                            // "Yes" as soon as GameHeaderImagePath holds at least one entry,
                            // otherwise "No".
                            string hasMetaData = Models.Manager.GameMetadataModel.GameHeaderImagePath.Count > 0 ? "Yes" : "No";
                            // Uses the TimeSpan "c" format, [-][d.]hh:mm:ss[.fffffff], which does
                            // not depend on culture. For example, 1.5 seconds becomes
                            // "00:00:01.5000000" and 90 seconds becomes "00:01:30".
                            string MetaDataDownloadDuration = Models.Manager.GameMetadataModel.GameMetadataDownloadTime.ToString("c");

                            // eVar19, eVar20 and eVar21 hold the event, action and label strings
                            // that WebInteraction puts under eventInfo for ACPLaunch. prop20 to
                            // prop22 repeat them in the same order.
                            this.eVar19 = "launch app";
                            this.eVar20 = "launch";
                            this.eVar21 = "Snapdragon Control Panel";
                            // RetrieveSetting is called separately by each class that needs the
                            // theme, so a launch body reads the setting twice: here and in
                            // WebPageMetadata.siteTheme.
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            this.eVar100 = Models.Manager.PreferencesModel.InitialLaunchTime;
                            // With placeholders, a result reads "<driver>|<app>|3|Yes|No":
                            // installed driver version, installed app version, profile count, the
                            // PackageModel flag, then the metadata flag.
                            this.eVar101 = driverVersion + "|" + acpVersion + "|" + added_profiles_count.ToString() + "|" + isSteamInstalled + "|" + hasMetaData;
                            this.eVar102 = MetaDataDownloadDuration;
                        }
                    }
                    /// <summary>
                    /// prop20 to prop22 repeat eVar19 to eVar21 of LaunchACPEventEvars. prop13
                    /// carries the user agent, as it does in every props class here.
                    /// </summary>
                    public class LaunchACPEventProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }

                        public LaunchACPEventProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "launch app";
                            this.prop21 = "launch";
                            this.prop22 = "Snapdragon Control Panel";
                        }
                    }

                    /// <summary>
                    /// Describes the system-info screen view. eVar113 is the only value built from
                    /// hardware queries. The rest are page names, clock readings, the theme and
                    /// fixed strings.
                    /// </summary>
                    public class ScreenViewEventEvars
                    {
                        public string eVar1 { get; }
                        public string eVar2 { get; }
                        public string eVar10 { get; }
                        public string eVar11 { get; }
                        public string eVar38 { get; }
                        public string eVar46 { get; }
                        public string eVar81 { get; }
                        public string eVar98 { get; }
                        public string eVar113 { get; }

                        public ScreenViewEventEvars()
                        {
                            string CPU_Name = Models.Manager.SystemInfoModel.GetCPUName();
                            string GPU_Name = Models.Manager.SystemInfoModel.GetGPUName();
                            uint CPU_cores = Models.Manager.SystemInfoModel.GetCPUCores();
                            string resolution_info = Models.Manager.SystemInfoModel.GetResolutionInfo();
                            string refresh_rate = Models.Manager.SystemInfoModel.GetRefreshRate();
                            // Six SystemInfoModel queries, all run each time a ScreenView body is
                            // built.
                            string driver_version = Models.Manager.SystemInfoModel.GetDriverVersionInfo();

                            // eVar1 and eVar2 repeat the page name that WebPageDetails.name also
                            // gets for ScreenView. All three must change together to stay
                            // consistent.
                            this.eVar1 = "qc:app:acp:systemInfo";
                            this.eVar2 = "qc:app:acp:systemInfo";
                            // Local time on a 12-hour clock with the current culture's AM/PM
                            // marker. For example, 14:05 gives "02:05 PM" under en-US. Unlike the
                            // UTC timestamp on Xdm, this reading follows the machine's time zone.
                            this.eVar10 = DateTime.Now.ToString("hh:mm tt");
                            // DayOfWeek.ToString() gives the enum's English name, such as
                            // "Wednesday", whatever the culture. WebPageMetadata.dayOfWeek makes
                            // the same reading on its own.
                            this.eVar11 = DateTime.Today.DayOfWeek.ToString();
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            // eVar46, eVar81 and eVar98 are literals sent on every ScreenView.
                            // They match prop34, prop36 and WebPageMetadata.pageLanguage
                            // respectively.
                            this.eVar46 = "not_logged_in";
                            this.eVar81 = "0";
                            this.eVar98 = "en";
                            // Six parts joined by "|". An 8-core machine gives
                            // "<cpu>|<gpu>|8|<resolution>|<rate>|<driver>", with the uint core
                            // count printed as a plain number.
                            this.eVar113 = CPU_Name + "|" + GPU_Name + "|" + CPU_cores.ToString() + "|" + resolution_info + "|" + refresh_rate + "|" + driver_version;
                        }
                    }

                    /// <summary>
                    /// prop1 and prop7 hold the same page name as eVar1 and eVar2. prop34, prop36
                    /// and prop38 mirror eVar46, eVar81 and eVar38.
                    /// </summary>
                    public class ScreenViewEventProps
                    {
                        public string prop1 { get; }
                        public string prop7 { get; }
                        public string prop13 { get; }
                        public string prop34 { get; }
                        public string prop36 { get; }
                        public string prop38 { get; }

                        public ScreenViewEventProps()
                        {
                            this.prop1 = "qc:app:acp:systemInfo";
                            this.prop7 = "qc:app:acp:systemInfo";
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop34 = "not_logged_in";
                            this.prop36 = "0";
                            // A third, separate theme read for one ScreenView body, after eVar38
                            // and before WebPageMetadata.siteTheme.
                            this.prop38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                        }
                    }

                    /// <summary>
                    /// Takes args as a GameCover and passes its two telemetry strings through
                    /// unchanged. Talvavan asks the same GameCover again for the values it sends as
                    /// appCreateInfo and graphicsInfo.
                    /// </summary>
                    public class ProfileCreateEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar38 { get; }
                        public string eVar111 { get; }
                        public string eVar112 { get; }

                        public ProfileCreateEvars(Object args)
                        {
                            GameCover gameCover = (args as GameCover);
                            this.eVar19 = "create profile app";
                            this.eVar20 = "create";
                            this.eVar21 = "Snapdragon Control Panel";
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            this.eVar111 = gameCover.GetTelemetryAppInfo();
                            this.eVar112 = gameCover.GetTelemetryGraphicsInfo();
                        }
                    }

                    /// <summary>
                    /// prop20 to prop22 repeat eVar19 to eVar21 of ProfileCreateEvars, plus the
                    /// user agent in prop13.
                    /// </summary>
                    public class ProfileCreateProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }

                        public ProfileCreateProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "create profile app";
                            this.prop21 = "create";
                            this.prop22 = "Snapdragon Control Panel";
                        }
                    }

                    /// <summary>
                    /// Takes args as AppInfoArgs. The success flag and the latest version come from
                    /// args; only the query duration comes from AppUpdateModel.
                    /// </summary>
                    public class AppCheckForUpdateEventEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar22 { get; }
                        public string eVar38 { get; }
                        public string eVar110 { get; }

                        public AppCheckForUpdateEventEvars(Object args)
                        {
                            Events.AppInfoArgs appInfo = (args as Events.AppInfoArgs);
                            string isQueryAppRequestSuccessString = (args as Events.AppInfoArgs).IsSuccess ? "Success" : "Fail";
                            string appUpdateQueryDurationString = Models.Manager.AppUpdateModel.CheckForUpdateQueryDurationString();
                            string latestAppVersion = appInfo.AppVersion;

                            // The four strings are, in order, event, action, label and detail.
                            // WebInteraction uses the same split for ACPCheckForUpdate.
                            this.eVar19 = "cta";
                            this.eVar20 = "click";
                            this.eVar21 = "Check for update";
                            this.eVar22 = "Snapdragon Control Panel";
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            // A successful query gives "Success|<duration>|<version>". Talvavan's
                            // qpmQueryInfo is built with the same three parts in the same order.
                            this.eVar110 = isQueryAppRequestSuccessString + "|" + appUpdateQueryDurationString + "|" + latestAppVersion;
                        }
                    }

                    /// <summary>
                    /// Carries the same four strings as eVar19 to eVar22, shifted to prop20 to
                    /// prop23.
                    /// </summary>
                    public class AppCheckForUpdateEventProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }
                        public string prop23 { get; }

                        public AppCheckForUpdateEventProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "cta";
                            this.prop21 = "click";
                            this.prop22 = "Check for update";
                            this.prop23 = "Snapdragon Control Panel";
                        }
                    }

                    /// <summary>
                    /// Reads only the install flag from its AppInstallStatus argument. The download
                    /// outcome, download duration, size and install duration all come from
                    /// AppUpdateModel.
                    /// </summary>
                    public class AppUpdateEventEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar22 { get; }
                        public string eVar38 { get; }
                        /// <summary>
                        /// eVar107 and eVar108 hold size and install duration both here and in
                        /// DriverUpdateEvars. The three-part outcome line goes to eVar109 here but
                        /// to eVar106 there.
                        /// </summary>
                        public string eVar107 { get; }
                        public string eVar108 { get; }
                        public string eVar109 { get; }

                        public AppUpdateEventEvars(Object args)
                        {
                            Events.AppInstallStatus appInstallStatus = (args as Events.AppInstallStatus);
                            string isAppDownloadSuccess = Models.Manager.AppUpdateModel.IsAppDownloadSuccess() ? "Success" : "Fail";
                            string appDownloadDurationDurationString = Models.Manager.AppUpdateModel.AppDownloadDurationString();
                            string isAppInstallSuccess = appInstallStatus.IsInstallSuccess ? "Success" : "Fail";

                            this.eVar19 = "cta";
                            this.eVar20 = "click";
                            this.eVar21 = "Update";
                            this.eVar22 = "Snapdragon Control Panel";
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            this.eVar107 = Models.Manager.AppUpdateModel.DownloadedAppSizeString();
                            this.eVar108 = Models.Manager.AppUpdateModel.AppInstallDurationString();
                            // A download that succeeded followed by a failed install gives
                            // "Success|<duration>|Fail". The two flags come from different
                            // sources: the model and args.
                            this.eVar109 = isAppDownloadSuccess + "|" + appDownloadDurationDurationString + "|" + isAppInstallSuccess;
                        }
                    }

                    public class AppUpdateEventProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }
                        public string prop23 { get; }

                        public AppUpdateEventProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "cta";
                            this.prop21 = "click";
                            this.prop22 = "Update";
                            this.prop23 = "Snapdragon Control Panel";
                        }
                    }

                    /// <summary>
                    /// Unlike the app check, the available version here comes from
                    /// DriverUpdateModel rather than from args. Only IsSuccess is read from the
                    /// DriverInfoArgs.
                    /// </summary>
                    public class DriverCheckForUpdateEventEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar22 { get; }
                        public string eVar38 { get; }
                        public string eVar103 { get; }

                        public DriverCheckForUpdateEventEvars(Object args)
                        {
                            Events.DriverInfoArgs driverInfo = (args as Events.DriverInfoArgs);
                            string driverUpdateQueryDurationString = Models.Manager.DriverUpdateModel.CheckForUpdateQueryDurationString();
                            string availableDriverVersion = Models.Manager.DriverUpdateModel.GetAvailableDriverVersion();
                            // The cast result is first used here, after both model calls have
                            // already run.
                            string isDriverQueryRequestSuccessString = driverInfo.IsSuccess ? "Success" : "Fail";

                            this.eVar19 = "cta";
                            this.eVar20 = "click";
                            this.eVar21 = "Check for update";
                            this.eVar22 = "Adreno GPU Driver";
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            // A failed query gives "Fail|<duration>|<version>". Talvavan's
                            // checkDriverUpdateInfo repeats it through its own calls.
                            this.eVar103 = isDriverQueryRequestSuccessString + "|" + driverUpdateQueryDurationString + "|" + availableDriverVersion;
                        }
                    }

                    public class DriverCheckForUpdateEventProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }
                        public string prop23 { get; }

                        public DriverCheckForUpdateEventProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "cta";
                            this.prop21 = "click";
                            this.prop22 = "Check for update";
                            this.prop23 = "Adreno GPU Driver";
                        }
                    }

                    public class DriverUpdateEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar22 { get; }
                        public string eVar38 { get; }
                        public string eVar106 { get; }
                        public string eVar107 { get; }
                        public string eVar108 { get; }

                        public DriverUpdateEvars(Object args)
                        {
                            // Download success comes from DriverUpdateModel and install success
                            // from args, so the two flags in eVar106 are read from different
                            // places.
                            Events.DriverInstallStatusArgs driverInstallStatus = (args as Events.DriverInstallStatusArgs);
                            string isDriverDownloadSuccess = Models.Manager.DriverUpdateModel.IsDriverDownloadSuccess() ? "Success" : "Fail";
                            string driverDownloadDurationString = Models.Manager.DriverUpdateModel.DriverDownloadDurationString();
                            string isDriverInstallSuccess = driverInstallStatus.IsInstallSuccess ? "Success" : "Fail";

                            this.eVar19 = "cta";
                            this.eVar20 = "click";
                            this.eVar21 = "Update";
                            this.eVar22 = "Adreno GPU Driver";
                            this.eVar38 = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            this.eVar106 = isDriverDownloadSuccess + "|" + driverDownloadDurationString + "|" + isDriverInstallSuccess;
                            this.eVar107 = Models.Manager.DriverUpdateModel.DownloadedDriverSizeString();
                            // Size and install duration are model strings passed through without
                            // formatting. Talvavan sends them again as downloadFileSize and
                            // installationDuration.
                            this.eVar108 = Models.Manager.DriverUpdateModel.DriverInstallDurationString();
                        }
                    }

                    public class DriverUpdateProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }
                        public string prop23 { get; }

                        public DriverUpdateProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "cta";
                            this.prop21 = "click";
                            this.prop22 = "Update";
                            this.prop23 = "Adreno GPU Driver";
                        }
                    }

                    /// <summary>
                    /// The only eVars class without an eVar38 theme value. Its parameter is named
                    /// obj but plays the same role as args elsewhere.
                    /// </summary>
                    public class AppCloseEventEvars
                    {
                        public string eVar19 { get; }
                        public string eVar20 { get; }
                        public string eVar21 { get; }
                        public string eVar104 { get; }
                        public string eVar105 { get; }

                        public AppCloseEventEvars(Object obj)
                        {
                            Events.CloseAppArgs appStatus = (obj as Events.CloseAppArgs);
                            this.eVar19 = "close app";
                            this.eVar20 = "close";
                            this.eVar21 = "Snapdragon Control Panel";
                            // AppProfileCount 5 and NewProfileCount 1 give "5|1". Talvavan's
                            // profileInfo builds the same string.
                            this.eVar104 = appStatus.AppProfileCount.ToString() + "|" + appStatus.NewProfileCount.ToString();
                            // AppUpTime is already a string and is copied as is, with no
                            // formatting here.
                            this.eVar105 = appStatus.AppUpTime;
                        }
                    }

                    public class AppCloseEventProps
                    {
                        public string prop13 { get; }
                        public string prop20 { get; }
                        public string prop21 { get; }
                        public string prop22 { get; }

                        public AppCloseEventProps()
                        {
                            this.prop13 = TelemetryStringConsts.UserAgent();
                            this.prop20 = "close app";
                            this.prop21 = "close";
                            this.prop22 = "Snapdragon Control Panel";
                        }
                    }
                }
            }

            /// <summary>
            /// Holds the page part and, except for ScreenView, the interaction part of an event.
            /// </summary>
            public class Web
            {
                public WebPageDetails webPageDetails { get; }
                public WebInteraction webInteraction { get; }
                public Web(ACPTelemetryEvents acpEvent, Object args)
                {

                    // ScreenView gets a page entry with a view counter but no interaction. Every
                    // other handled event gets both parts, and an unhandled one leaves both null.
                    switch (acpEvent)
                    {
                        case ACPTelemetryEvents.ScreenView:
                            webPageDetails = new WebPageDetails(acpEvent, args);
                            break;
                        case ACPTelemetryEvents.ACPLaunch:
                        case ACPTelemetryEvents.DriverCheckForUpdate:
                        case ACPTelemetryEvents.DriverUpdate:
                        case ACPTelemetryEvents.ACPCheckForUpdate:
                        case ACPTelemetryEvents.ACPUpdate:
                        case ACPTelemetryEvents.AppProfileCreate:
                        case ACPTelemetryEvents.ACPClose:
                            webPageDetails = new WebPageDetails(acpEvent, args);
                            webInteraction = new WebInteraction(acpEvent);
                            break;
                        default:
                            Logger.Get.Error("Unknown event type processed in Web object " + acpEvent.ToString());
                            break;
                    }
                }

                /// <summary>
                /// name is the only field whose value varies with the event. server and the
                /// metadata block are built the same way every time, and pageViews is set only for
                /// ScreenView.
                /// </summary>
                public class WebPageDetails
                {
                    public string name { get; }
                    
                    public string server { get; }
                    public PageViews pageViews { get; }
                    public WebPageMetadata _talvavan { get; }

                    public WebPageDetails(ACPTelemetryEvents acpEvent, Object args)
                    {

                        // The four update events share the software page name, profile creation
                        // maps to the graphics page and launch reports the games page.
                        switch (acpEvent)
                        {
                            case ACPTelemetryEvents.ACPLaunch:
                                this.name = "qc:app:acp:games";
                                break;
                            case ACPTelemetryEvents.ScreenView:
                                this.name = "qc:app:acp:systemInfo";
                                this.pageViews = new PageViews();
                                break;
                            case ACPTelemetryEvents.DriverCheckForUpdate:
                            case ACPTelemetryEvents.DriverUpdate:
                            case ACPTelemetryEvents.ACPCheckForUpdate:
                            case ACPTelemetryEvents.ACPUpdate:
                                this.name = "qc:app:acp:software";
                                break;
                            case ACPTelemetryEvents.AppProfileCreate:
                                this.name = "qc:app:acp:graphics";
                                break;
                            case ACPTelemetryEvents.ACPClose:
                                // The page name for ACPClose is whatever screen the CloseAppArgs
                                // reports, rather than a fixed literal.
                                Events.CloseAppArgs appCloseInfo = (args as Events.CloseAppArgs);
                                this.name = appCloseInfo.CurrentScreen;
                                break;
                            // Reached only by a direct construction, because Web builds no
                            // WebPageDetails for unhandled events. name then stays null, while
                            // server and _talvavan are still set below.
                            default:
                                Logger.Get.Error("Unknown event type processed in WebPageDetails object " + acpEvent.ToString());
                                break;
                        }

                        // Assigned after the switch, so it is set whatever the event.
                        this.server = "Snapdragon Control Desktop App";
                        // A fresh WebPageMetadata for each page entry, so its clock and theme
                        // readings are taken at this moment.
                        _talvavan = new WebPageMetadata();
                    }

                    /// <summary>
                    /// Page context read at construction: day, theme, local time and user agent,
                    /// with language and load time fixed as "en" and "0". The day and time use the
                    /// same formats as ScreenViewEventEvars.eVar11 and eVar10.
                    /// </summary>
                    public class WebPageMetadata
                    {
                        public string dayOfWeek { get; }
                        public string siteTheme { get; }
                        public string timeOfDay { get; }
                        public string userAgent { get; }
                        public string pageLanguage { get; }
                        public string pageLoadTime { get; }

                        public WebPageMetadata()
                        {
                            dayOfWeek = DateTime.Today.DayOfWeek.ToString();
                            siteTheme = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Theme);
                            timeOfDay = DateTime.Now.ToString("hh:mm tt");
                            userAgent = TelemetryStringConsts.UserAgent() ;
                            pageLanguage = "en";
                            // A string rather than a number, like every field in this class.
                            pageLoadTime = "0";
                        }
                    }

                    /// <summary>
                    /// A counter fixed at 1. Only the ScreenView branch of WebPageDetails creates
                    /// one.
                    /// </summary>
                    public class PageViews
                    {
                        public int value { get; }

                        public PageViews()
                        {
                            value = 1;
                        }
                    }
                }

                /// <summary>
                /// The link-click counter is always 1. On ScreenView, name and _talvavan stay null,
                /// but type and linkClicks are still set. Web does not build this object for
                /// ScreenView anyway.
                /// </summary>
                public class WebInteraction
                {
                    public string name { get; }
                    public string type { get; }
                    public Dictionary<string, Object> _talvavan { get; }
                    public Dictionary<string, Object> linkClicks { get; }

                    /// <summary>
                    /// Each handled case other than ScreenView sets name to the event string and
                    /// nests an eventInfo map under _talvavan. The four update cases have four
                    /// entries, adding a detail that names what was checked or updated; launch,
                    /// profile creation and close have three.
                    /// </summary>
                    public WebInteraction(ACPTelemetryEvents acpEvent)
                    {
                        switch (acpEvent)
                        {
                            case ACPTelemetryEvents.ACPLaunch:
                                name = "launch app";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "launch app" },
                                            { "label", "Snapdragon Control Panel" },
                                            { "action", "launch" },
                                        }
                                    }
                                };
                                break;
                            // The driver and app variants differ only in the detail string, and
                            // the check and update variants differ only in the label.
                            case ACPTelemetryEvents.DriverCheckForUpdate:
                                name = "cta";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "cta" },
                                            { "label", "Check for update" },
                                            { "action", "click" },
                                            { "detail", "Adreno GPU Driver" },
                                        }
                                    }
                                };
                                break;
                            case ACPTelemetryEvents.DriverUpdate:
                                name = "cta";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "cta" },
                                            { "label", "Update" },
                                            { "action", "click" },
                                            { "detail", "Adreno GPU Driver" },
                                        }
                                    }
                                };
                                break;
                            case ACPTelemetryEvents.ACPCheckForUpdate:
                                name = "cta";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "cta" },
                                            { "label", "Check for update" },
                                            { "action", "click" },
                                            { "detail", "Snapdragon Control Panel" },
                                        }
                                    }
                                };
                                break;
                            case ACPTelemetryEvents.ACPUpdate:
                                name = "cta";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "cta" },
                                            { "label", "Update" },
                                            { "action", "click" },
                                            { "detail", "Snapdragon Control Panel" },
                                        }
                                    }
                                };
                                break;
                            case ACPTelemetryEvents.AppProfileCreate:
                                name = "create profile app";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "create profile app" },
                                            { "label", "Snapdragon Control Panel" },
                                            { "action", "create" },
                                        }
                                    }
                                };
                                break;
                            case ACPTelemetryEvents.ACPClose:
                                name = "close app";
                                _talvavan = new Dictionary<string, Object>()
                                {
                                    {
                                        "eventInfo", new Dictionary<string, Object>()
                                        {
                                            { "event", "close app" },
                                            { "label", "Snapdragon Control Panel" },
                                            { "action", "close" },
                                        }
                                    }
                                };
                                break;
                            // Listed apart from default so that ScreenView writes no error log
                            // here.
                            case ACPTelemetryEvents.ScreenView:
                                break;
                            default:
                                Logger.Get.Error("Unknown event type processed in WebInteraction object " + acpEvent.ToString());
                                break;
                        }

                        // Assigned after the switch, so unhandled events also get type "other".
                        type = "other";
                        linkClicks = new Dictionary<string, Object>()
                        {
                            {"value", 1}
                        };                        
                    }
                }
            }

            /// <summary>
            /// Holds device identities and a desktopApp map of event-specific strings. desktopApp
            /// repeats the data-carrying eVars of the same event under descriptive keys, each value
            /// built by its own calls. ScreenView and unhandled events leave desktopApp null.
            /// </summary>
            public class Talvavan
            {
                public Identities identities { get; }
                public Dictionary<string, Object> desktopApp { get; }
                public Talvavan(ACPTelemetryEvents acpEvent, Object args)
                {
                    // Built before the switch, so every event gets identities, including
                    // ScreenView and unhandled ones.
                    identities = new Identities();                   

                    switch (acpEvent)
                    {
                        case ACPTelemetryEvents.ACPLaunch:
                            {
                                string driverVersion = Models.Manager.DriverUpdateModel.GetInstalledDriverVersion();
                                string acpVersion = Models.Manager.AppUpdateModel.GetInstalledAppVersion();
                                // The same -1 offset as in LaunchACPEventEvars: four covers give
                                // 3.
                                int added_profiles_count = Models.Manager.GameModel.GameCovers.Count - 1;
                                string isSteamInstalled = Models.Manager.PackageModel.IsSteamInstalled ? "Yes" : "No";
                                string hasMetaData = Models.Manager.GameMetadataModel.GameHeaderImagePath.Count > 0 ? "Yes" : "No";
                                string MetaDataDownloadDuration = Models.Manager.GameMetadataModel.GameMetadataDownloadTime.ToString("c");
                                // The first value is the same five-part "|" line as eVar101. The
                                // other two repeat eVar100 and eVar102.
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    
                                    {"appLaunchInfo", driverVersion + "|" + acpVersion + "|" + added_profiles_count.ToString() + "|" + isSteamInstalled + "|" + hasMetaData},
                                    {"acpInstallTimestamp", Models.Manager.PreferencesModel.InitialLaunchTime},
                                    {"steamMetaDataDownloadTime", MetaDataDownloadDuration},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.DriverCheckForUpdate:
                            {
                                // Produces the same string as eVar103: "Success" or "Fail", then
                                // the query duration, then the driver version that
                                // DriverUpdateModel reports as available.
                                string isDriverQueryRequestSuccessString = (args as Events.DriverInfoArgs).IsSuccess ? "Success" : "Fail";
                                string driverUpdateQueryDurationString = Models.Manager.DriverUpdateModel.CheckForUpdateQueryDurationString();
                                string availableDriverVersion = Models.Manager.DriverUpdateModel.GetAvailableDriverVersion();
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    {"checkDriverUpdateInfo", isDriverQueryRequestSuccessString + "|" + driverUpdateQueryDurationString + "|" + availableDriverVersion},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.DriverUpdate:
                            {
                                Events.DriverInstallStatusArgs driverInstallStatus = (args as Events.DriverInstallStatusArgs);
                                string isDriverDownloadSuccess = Models.Manager.DriverUpdateModel.IsDriverDownloadSuccess() ? "Success" : "Fail";
                                string driverDownloadDurationString = Models.Manager.DriverUpdateModel.DriverDownloadDurationString();
                                string isDriverInstallSuccess = driverInstallStatus.IsInstallSuccess ? "Success" : "Fail";

                                // downloadFileSize and installationDuration are the same key names
                                // used for ACPUpdate. Only the event type tells driver values from
                                // app values.
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    {"downloadDriverInfo", isDriverDownloadSuccess + "|" + driverDownloadDurationString + "|" + isDriverInstallSuccess},
                                    {"downloadFileSize", Models.Manager.DriverUpdateModel.DownloadedDriverSizeString()},
                                    {"installationDuration", Models.Manager.DriverUpdateModel.DriverInstallDurationString()},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.ACPCheckForUpdate:
                            {
                                Events.AppInfoArgs appInfo = (args as Events.AppInfoArgs);
                                string isQueryAppRequestSuccessString = (args as Events.AppInfoArgs).IsSuccess ? "Success" : "Fail";
                                string appUpdateQueryDurationString = Models.Manager.AppUpdateModel.CheckForUpdateQueryDurationString();
                                string latestAppVersion = appInfo.AppVersion;

                                // The same three parts as eVar110 of AppCheckForUpdateEventEvars,
                                // with the version taken from args.
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    {"qpmQueryInfo", isQueryAppRequestSuccessString + "|" + appUpdateQueryDurationString + "|" + latestAppVersion},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.ACPUpdate:
                            {
                                Events.AppInstallStatus appInstallStatus = (args as Events.AppInstallStatus);
                                string isAppDownloadSuccess = Models.Manager.AppUpdateModel.IsAppDownloadSuccess() ? "Success" : "Fail";
                                string appDownloadDurationDurationString = Models.Manager.AppUpdateModel.AppDownloadDurationString();
                                string isAppInstallSuccess = appInstallStatus.IsInstallSuccess ? "Success" : "Fail";

                                // downloadACPInfo matches eVar109. The other two keys match
                                // eVar107 and eVar108.
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    {"downloadACPInfo", isAppDownloadSuccess + "|" + appDownloadDurationDurationString + "|" + isAppInstallSuccess},
                                    {"downloadFileSize", Models.Manager.AppUpdateModel.DownloadedAppSizeString()},
                                    {"installationDuration", Models.Manager.AppUpdateModel.AppInstallDurationString()},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.AppProfileCreate:
                            {
                                GameCover gameCover = (args as GameCover);
                                // Calls the same two GameCover methods that ProfileCreateEvars
                                // calls, so each string is computed twice per body.
                                desktopApp = new Dictionary<string, Object>()
                                {                                    
                                    {"appCreateInfo", gameCover.GetTelemetryAppInfo()},
                                    {"graphicsInfo", gameCover.GetTelemetryGraphicsInfo()},
                                };
                                break;
                            }
                        case ACPTelemetryEvents.ACPClose:
                            {
                                Events.CloseAppArgs appStatus = (args as Events.CloseAppArgs);
                                // Uptime comes first, then the "5|1"-style profile counts, which
                                // is the reverse of the eVar104 and eVar105 order.
                                desktopApp = new Dictionary<string, Object>()
                                {
                                    {"appUpTime", appStatus.AppUpTime},
                                    {"profileInfo", appStatus.AppProfileCount.ToString() + "|" + appStatus.NewProfileCount.ToString()}
                                };
                                break;
                            }
                        // ScreenView has no desktopApp data. It is listed so that it skips the
                        // error log.
                        case ACPTelemetryEvents.ScreenView:
                            break;
                        default:
                            Logger.Get.Error("Unknown event type processed in Talvavan object " + acpEvent.ToString());
                            break;
                    }
                }

                /// <summary>
                /// email and qCGUID are always empty strings, so only deviceId varies.
                /// </summary>
                public class Identities
                {
                    public string email { get; }
                    public string qCGUID { get; }
                    public string deviceId { get; }

                    public Identities()
                    {
                        email = "";
                        qCGUID = "";
                        // A separate GetUniqueHash call from the one IdentityMap makes.
                        deviceId = TelemetryUtils.GetUniqueHash();
                    }
                }
            }
        }

        /// <summary>
        /// The same for every event: an identity block whose fetch list holds one fixed entry.
        /// </summary>
        public class Query
        {
            public Identity identity { get; }
       
            public Query()
            {
                identity = new Identity();
            }

            public class Identity
            {
                public List<string> fetch { get; }

                public Identity()
                {
                    // A single literal string, and nothing here adds to the list.
                    fetch = new List<string>()
                    {
                        "ECID",
                    };
                }
            }
        }
    }
}
