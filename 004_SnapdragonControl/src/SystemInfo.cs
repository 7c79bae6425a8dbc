/*
 * Turns the system information reported by the core backend into display rows grouped by category,
 * and derives summary values and the chipset type from them. When the backend raises
 * SystemInfoReady, the work is queued onto the main thread, the per-API collections are cleared
 * and ParseSystemInfo rebuilds each category it receives. Each property becomes a SystemInfo row,
 * which splits its key into a readable title and, for extension lists, builds a UriClass per
 * extension with a reference page link when the name has a known prefix. Rows go to a priority or
 * a regular collection by their IsVizPriority flag, and keys prefixed VK., DX11., DX12. or CL. go
 * to shared per-API collections instead of their category. Navigation to the category page selects
 * the matching collections, and the page load event then reports which API panels and expanders
 * have content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.Graphics.Printing;
using Windows.UI;
using CoreInterface;
using Microsoft.UI.Dispatching;
using Windows.System;

namespace SnapdragonControl
{
    /// <summary>
    /// One display row built from a property; Key keeps the raw name, while Title and Content are
    /// the formatted forms.
    /// </summary>
    public class SystemInfo
    {
        public string Key;
        public string Value;
        public string Metric;
        public string Title { get; }
        public string Content { get; }
        public string Tooltip;
        public bool IsPriority;

        public List<UriClass> UriSource = [];

        public SystemInfo(string key, PropertyDetails value)
        {
            Key = key;
            Metric = value.Metric;
            Tooltip = value.ToolTip;
            IsPriority = value.IsVizPriority;

            if (key == "InstalledDisplayDrivers")
            {
                // Each comma becomes a line break, so the drivers show one per line.
                Value = value.Value.Replace(',', '\n');
            }
            else if (key == "DeviceExtensions" || key == "InstanceExtensions" || key == "PlatformExtensions")
            {
                // A value such as [VK_A 1,VK_B 2,] loses its brackets and its trailing comma and
                // becomes VK_A 1,VK_B 2, which then splits into two entries.
                Value = value.Value.TrimStart('[').TrimEnd(']').TrimEnd(',');
                string[] extensions = Value.Split(',');
                foreach (string extension in extensions)
                {
                    UriSource.Add(new UriClass(extension));
                }
            }
            else
            {
                Value = value.Value;
            }


            // Splits the PascalCase key into words and keeps runs of capitals together:
            // CurrentRefreshRate gives Current Refresh Rate, and GPUName gives GPU Name, because
            // the first alternative ends the capital run just before the capital that starts the
            // next word.
            Title = string.Join(" ", Regex.Matches(Key, @"([A-Z]+(?=[A-Z]+[^A-Z])|[A-Z][^A-Z]+|[A-Z]+$)"));
            // Content appends the unit when there is one, so 60 with the metric Hz gives 60 Hz.
            Content = string.IsNullOrEmpty(Metric) ? Value : Value + " " + Metric;
        }
    }

    public class UriClass
    {
        public string Title;
        public Uri Uri;

        public UriClass(string toParse)
        {
            // Only the text before the first space is kept as the name; anything after it is
            // discarded.
            string[] lines = toParse.Split(" ");
            Title = lines[0];
            try
            {
                if (Title.StartsWith("VK_", StringComparison.Ordinal))
                {
                    Uri = new Uri("https://registry.khronos.org/vulkan/specs/1.3-extensions/man/html/" + Title + ".html");
                }
                else if (Title.StartsWith("cl_", StringComparison.Ordinal))
                {
                    // A name shorter than six characters makes Substring throw, and the catch
                    // below leaves Uri null; a name that matches no prefix also leaves Uri null.
                    if (Title.Substring(3, 3).Equals("khr", StringComparison.Ordinal))
                    {
                        Uri = new Uri("https://registry.khronos.org/OpenCL/sdk/3.0/docs/man/html/" + Title + ".html");
                    }
                    else if (Title.Substring(3, 3).Equals("ext", StringComparison.Ordinal))
                    {
                        Uri = new Uri("https://registry.khronos.org/OpenCL/extensions/ext/" + Title + ".html");
                    }
                    else if (Title.Substring(3, 4).Equals("qcom", StringComparison.Ordinal))
                    {
                        Uri = null;
                    }
                }
            }
            catch
            {
                Uri = null;
            }

        }
    }



    public class SystemInfoModel
    {
        private SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset m_snapdragonChipset;
        public SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset SnapdragonChipset => m_snapdragonChipset;

        public bool IsSnapdragonX => (m_snapdragonChipset == SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Snapdragon_X);
        public bool IsSnapdragonX2 => (m_snapdragonChipset == SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Snapdragon_X2);

        public ObservableCollection<SystemInfo> SelectedCategory = [];
        public ObservableCollection<SystemInfo> SelectedPriority = [];


        public ObservableCollection<SystemInfo> VkCategory = [];
        public ObservableCollection<SystemInfo> VkPriority = [];
        public ObservableCollection<SystemInfo> ClCategory = [];
        public ObservableCollection<SystemInfo> ClPriority = [];
        public ObservableCollection<SystemInfo> Dx11Category = [];
        public ObservableCollection<SystemInfo> Dx11Priority = [];
        public ObservableCollection<SystemInfo> Dx12Category = [];
        public ObservableCollection<SystemInfo> Dx12Priority = [];

        private readonly Dictionary<string, ObservableCollection<SystemInfo>> m_systemInfo = [];
        private readonly Dictionary<string, ObservableCollection<SystemInfo>> m_priorityInfo = [];

        /// <summary>
        /// The categories of the system info, such as CPU and GPU, in the order the core sent them.
        /// </summary>
        public IReadOnlyCollection<string> Categories => m_systemInfo.Keys;
        /// <summary>
        /// When false, the detected chipset is kept only in memory and is not written to the app's
        /// local settings.
        /// </summary>
        private bool m_updateLocalSettings;

        public SystemInfoModel(bool updateLocalSettings = true)
        {
            m_updateLocalSettings = updateLocalSettings;
            CoreBackendWrapper.CoreBackend.RaiseUIEvent += (object o, UIEvent e) =>
            {
                // Queued onto the main thread queue, so the observable collections changed here
                // are only modified from that thread.
                Globals.mainThreadQueue.TryEnqueue(() =>
                {
                    if (e.type == UIEventType.SystemInfoReady)
                    {
                        // Only the per-API collections are cleared, because they collect rows from
                        // every category; the per-category collections are replaced in
                        // ParseSystemInfo rather than cleared.
                        VkCategory.Clear();
                        VkPriority.Clear();
                        ClCategory.Clear();
                        ClPriority.Clear();
                        Dx11Category.Clear();
                        Dx11Priority.Clear();
                        Dx12Category.Clear();
                        Dx12Priority.Clear();
                        ParseSystemInfo();
                    }
                });
            };

            Events.View.FrameNavigated += delegate (object o, Events.NavigateArgs e)
            {
                // e.Class is a type name string, and the selection only changes when it resolves
                // to CategoryInfoPage; e.Content is used as the category key, such as GPU.
                if (Type.GetType(e.Class) == typeof(CategoryInfoPage))
                {
                    // TryGetValue writes null to SelectedCategory on a miss, so the empty
                    // collection assignment below is required.
                    if (!m_systemInfo.TryGetValue(e.Content, out SelectedCategory))
                    {
                        SelectedCategory = [];
                        Logger.Get.Error("Did not find any system info for category: " + e.Content);
                    }
                    if (!m_priorityInfo.TryGetValue(e.Content, out SelectedPriority))
                    {
                        SelectedPriority = [];
                        Logger.Get.Error("Did not find any priority info for category: " + e.Content);
                    }
                }
            };

            Events.View.CategoryInfoPageLoaded += delegate (object o, EventArgs e)
            {
                // Reference comparison: it is true only when the selected collection is the very
                // GPU collection chosen during navigation. In that case each API's panel is shown
                // when the API has priority rows, and its expander when it has regular rows.
                if (m_systemInfo.TryGetValue("GPU", out var collection) && SelectedCategory == collection)
                {
                    // Only initialize the API panels for GPU page
                    Events.Controller.InitializeSystemInfo?.Invoke(this, new Events.InitializeSystemInfoArgs()
                    {
                        ShowDx11Panel = Dx11Priority.Count > 0,
                        ShowDx12Panel = Dx12Priority.Count > 0,
                        ShowVkPanel = VkPriority.Count > 0,
                        ShowClPanel = ClPriority.Count > 0,
                        ShowDx11Expander = Dx11Category.Count > 0,
                        ShowDx12Expander = Dx12Category.Count > 0,
                        ShowVkExpander = VkCategory.Count > 0,
                        ShowClExpander = ClCategory.Count > 0
                    });
                }
                else
                {
                    // Any other category gets an argument object with no flags set.
                    Events.Controller.InitializeSystemInfo?.Invoke(this, new Events.InitializeSystemInfoArgs());
                }
            };
        }


        private void ParseSystemInfo()
        {
            // Each result entry maps a category name to a list of property dictionaries.
            var results = CoreBackendWrapper.CoreBackend.GetSystemInfo();

            foreach (var category in results)
            {
                if (category.Key == "MEM")
                {
                    continue;  // Not using this value for the User interface
                }

                // Fresh collections replace any from an earlier run, so a repeated SystemInfoReady
                // does not duplicate rows; a category missing from the new results keeps its old
                // collections.
                var tmp = m_systemInfo[category.Key] = [];
                var priority = m_priorityInfo[category.Key] = [];

                foreach (var dict in category.Value)
                {
                    foreach (var property in dict)
                    {
                        if (property.Key.StartsWith("VK."))
                        {
                            // The API prefix is stripped and the row goes to the shared per-API
                            // collections whatever its category, so VK.Version is stored as
                            // Version in VkPriority or VkCategory.
                            AddInfoToCategory(VkPriority, VkCategory, property.Key.Substring(3), property.Value);
                        }
                        else if (property.Key.StartsWith("DX11."))
                        {
                            AddInfoToCategory(Dx11Priority, Dx11Category, property.Key.Substring(5), property.Value);
                        }
                        else if (property.Key.StartsWith("DX12."))
                        {
                            AddInfoToCategory(Dx12Priority, Dx12Category, property.Key.Substring(5), property.Value);
                        }
                        else if (property.Key.StartsWith("CL."))
                        {
                            AddInfoToCategory(ClPriority, ClCategory, property.Key.Substring(3), property.Value);
                        }
                        else
                        {
                            AddInfoToCategory(priority, tmp, property.Key, property.Value);
                        }
                    }
                    // Only the first property dictionary of each category is read; later ones in
                    // the list are skipped.
                    break;
                }
            }

            m_snapdragonChipset = GetChipsetType();
            if (m_updateLocalSettings)
            {
                try
                {
                    // Stored as the enum's integer value under the SnapdragonChipset key; a
                    // failure is only logged, and parsing still completes.
                    Windows.Storage.ApplicationData.Current.LocalSettings.Values["SnapdragonChipset"] = (int)m_snapdragonChipset;
                }
                catch (Exception e)
                {
                    Logger.Get.Error("Error updating SnapdragonChipset in local settings: " + e.Message);
                }
            }

            // Raised last, after the collections and the chipset are in place, so handlers can
            // call the Get methods.
            Events.Controller.SystemInfoInitComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A property goes to exactly one of the pair: to priority when IsVizPriority is set,
        /// otherwise to the regular collection.
        /// </summary>
        private void AddInfoToCategory(ObservableCollection<SystemInfo> priority, ObservableCollection<SystemInfo> category, string name, PropertyDetails prop)
        {
            if (prop.IsVizPriority)
            {
                priority.Add(new SystemInfo(name, prop));
            }
            else
            {
                category.Add(new SystemInfo(name, prop));
            }
        }

        /// <summary>
        /// Read from the CPU priority collection; returns an empty string when that category was
        /// never parsed, and null when it has no Name row.
        /// </summary>
        public string GetCPUName()
        {
            string name = "";
            if (m_priorityInfo.TryGetValue("CPU", out var collection))
            {
                name = GetSystemInfoValue(collection, "Name");
            }
            return name;
        }

        public string GetGPUName()
        {
            string name = "";

            if (m_priorityInfo.TryGetValue("GPU", out var collection))
            {
                name = GetSystemInfoValue(collection, "Name");
            }

            return name;
        }
        /// <summary>
        /// Returns 0 when there is no CPU category; otherwise parses the NumberOfCores priority
        /// row.
        /// </summary>
        public uint GetCPUCores()
        {
            uint coreCount = 0;

            if (m_priorityInfo.TryGetValue("CPU", out var collection))
            {
                coreCount = uint.Parse(GetSystemInfoValue(collection, "NumberOfCores"));
            }

            return coreCount;
        }
        /// <summary>
        /// Uses the regular GPU collection, not the priority one; a GPU that reports 1920 and 1080
        /// gives 1920 x 1080, and a missing row leaves its side empty.
        /// </summary>
        public string GetResolutionInfo()
        {
            string Resolution = "";

            if (m_systemInfo.TryGetValue("GPU", out var collection))
            {
                var horizontal = GetSystemInfoValue(collection, "CurrentHorizontalResolution");
                var vertical = GetSystemInfoValue(collection, "CurrentVerticalResolution");

                Resolution = horizontal + " x " + vertical;
            }

            return Resolution;
        }
        public string GetRefreshRate()
        {
            string RefreshRate = "";

            if (m_systemInfo.TryGetValue("GPU", out var collection))
            {
                RefreshRate = GetSystemInfoValue(collection, "CurrentRefreshRate");
            }

            return RefreshRate;
        }

        /// <summary>
        /// Joins in the order DX12, DX11, VK, CL; a missing version concatenates as empty, so all
        /// three separators are always present, for example 1.0|1.0||2.0 when there is no VK row.
        /// </summary>
        public string GetDriverVersionInfo()
        {
            string vkDriver = GetDriverInfoValue(VkPriority, "Version");
            string dx11Driver = GetDriverVersion(Dx11Priority);
            string dx12Driver = GetDriverVersion(Dx12Priority);
            string clDriver = GetDriverInfoValue(ClPriority, "Version");

            return dx12Driver + "|" + dx11Driver + "|" + vkDriver + "|" + clDriver;
        }

        private string GetSystemInfoValue(ObservableCollection<SystemInfo> collection, string key)
        {
            // Returns the Value of the first row with that key, or null when none matches.
            return collection.FirstOrDefault(info => info.Key == key)?.Value;
        }

        private string GetDriverInfoValue(ObservableCollection<SystemInfo> collection, string key)
        {
            return collection.FirstOrDefault(info => info.Key == key)?.Value;
        }

        private string GetDriverVersion(ObservableCollection<SystemInfo> collection)
        {
            var driver = GetDriverInfoValue(collection, "Version");
            return string.IsNullOrEmpty(driver) ? "" : driver;
        }

        private SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset GetChipsetType()
        {
            // Determine laptop type
            var cpu_name = GetCPUName();
            var gpu_name = GetGPUName();

            // Check for X2 Elite first since X Elite and X2 Elite both contain "Elite"
            // and an X2 device will also let the GPU check below pass
            if (gpu_name.Contains("Adreno(TM) X2-") && cpu_name.Contains("Snapdragon(R) X2 "))
            {
                return SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Snapdragon_X2;
            }
            else if (gpu_name.Contains("Adreno(TM) X1-") && cpu_name.Contains("Snapdragon(R) X "))
            {
                return SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Snapdragon_X;
            }
            // Also reached before any parse, when both names are empty and no Contains check can
            // match.
            return SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Unknown;
        }
    }
}
