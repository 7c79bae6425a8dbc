/*
 * Provides small helpers for the control's XAML pages: a fixed list of app display names with a
 * membership test, a value converter that turns bound values into strings, a resolver that expands
 * a braced folder GUID into an absolute path, a page title and class holder with a cast that never
 * returns null, and a style selector that alternates list row styles. The types share no state
 * with each other. DefaultApps and KnownGuids read only static read-only tables, and the style
 * selector pulls its styles from the global resources dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using SnapdragonControlUtilities;

namespace SnapdragonControl
{
    internal class DefaultApps
    {
        /// <summary>
        /// Some names appear twice, such as "Debuggable Package Manager" and "Debugging Help". This
        /// does not change the result of Contains, which scans the list in order.
        /// </summary>
        private static readonly List<string> m_apps = [
                "Snapdragon Control Panel",
        "Solitaire & Casual Games",
        "Movies & TV",
        "Sound Recorder",
        "Game Bar",
        "Microsoft Teams (work or school)",
        "Developer PowerShell for VS 2022",
        "Windows PowerShell (x64)",
        "Windows Software Development Kit",
        "ARM64_x86 Cross Tools Command Prompt for VS 2022",
        "Remote Debugger",
        "Remote Debugger (ARM64)",
        "x64 Native Tools Command Prompt for VS 2022",
        "Performance Monitor",
        "Computer Management",
        "Task Manager",
        "Debuggable Package Manager",
        "Developer Command Prompt for VS 2022",
        "x64_x86 Cross Tools Command Prompt for VS 2022",
        "Event Viewer",
        "Local Security Policy",
        "Task Scheduler",
        "ARM64_x64 Cross Tools Command Prompt for VS 2022",
        "Resource Monitor",
        "Windows PowerShell ISE (x64)",
        "x86 Native Tools Command Prompt for VS 2022",
        "Windows Speech Recognition",
        "Remote Debugger (x64 and x86)",
        "Debuggable Package Manager",
        "x86_x64 Cross Tools Command Prompt for VS 2022",
        "ARM64 Native Tools Command Prompt for VS 2022",
        "Database Compare",
        "Excel",
        "Access",
        "Telemetry Log for Office",
        "Publisher",
        "OneNote",
        "Outlook",
        "PowerPoint",
        "Office Language Preferences",
        "Spreadsheet Compare",
        "Word",
        "OneDrive",
        "Visual Studio Installer",
        "Windows Tools",
        "Control Panel",
        "File Explorer",
        "Windows Media Player Legacy",
        "Remote Desktop Connection",
        "Run",
        "Microsoft Edge",
        "Application Verifier Help",
        "Application Verifier (ARM64)",
        "Character Map",
        "Disk Cleanup",
        "Command Prompt",
        "Component Services",
        "Defragment and Optimize Drives",
        "Live captions",
        "Magnifier",
        "System Configuration",
        "System Information",
        "Narrator",
        "ODBC Data Sources (32-bit)",
        "On-Screen Keyboard",
        "Print Management",
        "Steps Recorder",
        "Recovery Drive",
        "Services",
        "Voice access",
        "Windows Defender Firewall with Advanced Security",
        "Windows PowerShell",
        "Windows PowerShell ISE",
        "WordPad",
        "Remote Debugger Configuration Wizard",
        "Remote Debugger Configuration Wizard",
        "Windows Kits Feedback",
        "Global Flags (ARM64)",
        "WinDbg (ARM64)",
        "Debugging Help",
        "Global Flags (ARM)",
        "WinDbg (ARM)",
        "Debugging Help",
        "Global Flags (X86)",
        "WinDbg (X86)",
        "Documentation for Desktop Apps",
        "Samples for Desktop Apps",
        "Tools for Desktop Apps",
        "Documentation for Windows Store Apps",
        "Samples for Windows Store Apps",
        "Tools for Windows Store Apps",
        "GPUView Help",
        "GPUView",
        "Windows Performance Recorder",
        "Windows PowerShell (x86)",
        "Windows PowerShell ISE (x86)",
        "Registry Editor",
        "Settings",
        "Wireless Display",
        "Movies",
        "Windows Security",
        "Feedback Hub",
        "Voice Recorder",
        "Quick Assist",
        "Camera",
        "Journal",
        "Microsoft 365 (Office)",
        "Cortana",
        "Xbox Game Bar",
        "Sticky Notes",
        "News",
        "Calculator",
        "Xbox",
        "Windows Performance Analyzer",
        "Windows Performance Analyzer Exporter",
        "XPerf",
        "Weather",
        "Family",
        "Media Player",
        "Clock",
        "Microsoft Whiteboard",
        "Notepad",
        "Phone Link",
        "Maps",
        "Microsoft To Do",
        "Get Help",
        "Get Started",
        "Windows Backup",
        "Snipping Tool",
        "Mail",
        "Calendar",
        "Terminal",
        "Microsoft Store",
        "Microsoft Teams",
        "Microsoft Clipchamp",
        "Tips",
        "Solitaire",
        "Power Automate",
        "Paint",
        "Photos",
        "Video Editor"
        ];

        /// <summary>
        /// Matching is exact and case-sensitive under default string equality, so "Notepad" is
        /// found and "notepad" is not.
        /// </summary>
        public static bool Contains(string s)
        {
            return m_apps.Contains(s);
        }
    }

    public class GameSettingsValueConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Every path returns a string. A string value comes back as is when the parameter is also
        /// a string, and the parameter's content is never read. In every other case the value goes
        /// through ToString, and null becomes "". For example, 42 becomes "42".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language) 
        {
            string svalue = value as string;
            string strParameter = parameter as string;

            if (svalue != null && strParameter != null)
            {
                return svalue ?? "";
            }

            return (value ?? "").ToString() ?? "";
        }

        /// <summary>
        /// Conversion is one-way, so a two-way binding that writes back will throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }


    public class KnownGuids
    {
        /// <summary>
        /// Keys are uppercase GUID text without braces and are matched exactly, so a lowercase GUID
        /// in the input finds no folder.
        /// </summary>
        private static readonly Dictionary<string, Environment.SpecialFolder> m_folderMap = new()
        {
            { "7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E",  Environment.SpecialFolder.ProgramFilesX86 },
            { "6D809377-6AF0-444B-8957-A3773F02200E",  Environment.SpecialFolder.ProgramFiles },
            { "1AC14E77-02E7-4E5D-B744-2EB1AE5198B7",  Environment.SpecialFolder.System },
            { "D65231B0-B2F1-4857-A4CE-A8E7C6EA7D27",  Environment.SpecialFolder.SystemX86 },
            { "F38BF404-1D43-42F2-9305-67DE0B28FC23",  Environment.SpecialFolder.Windows },
        };

        /// <summary>
        /// Splitting "{6D809377-6AF0-444B-8957-A3773F02200E}\App\x.exe" on both braces gives "",
        /// the GUID and "\App\x.exe". The GUID selects ProgramFiles, and the tail is appended with
        /// no separator added, so the tail must start with one. Input without '{' is returned
        /// unchanged, and input must not be null.
        /// </summary>
        public static string GetAbsolutePath(string relative)
        {
            if (!relative.Contains('{')) return relative;
            string[] parts = relative.Split(['}', '{']);
            // Three parts means a single brace pair. Any text before '{' lands in parts[0] and is
            // discarded: "C:{GUID}x" keeps only the folder plus "x". An unknown GUID or any other
            // brace layout falls through to "".
            if (parts.Length == 3)
            {
                if (m_folderMap.TryGetValue(parts[1], out Environment.SpecialFolder folder))
                {
                    return Environment.GetFolderPath(folder) + parts[2];
                }
            }

            return "";
        }
    }


    public class PageWrapper
    {
        public string Title { get; set; } = "";
        public string Class { get; set; } = "";

        /// <summary>
        /// Anything that is not a PageWrapper, null included, becomes a fresh wrapper whose Title
        /// and Class are "". This gives bindings a non-null object.
        /// </summary>
        public static PageWrapper ToPageWrapper(object o)
        {
            return o as PageWrapper ?? new PageWrapper();
        }
    }

    public class ListViewItemStyleSelector : global::Microsoft.UI.Xaml.Controls.StyleSelector
    {
        /// <summary>
        /// The parity of the item's index picks the style. Indices 0, 2 and 4 get
        /// DefaultListViewItemStyle, and odd indices get AltListViewItemStyle. If the item is
        /// missing, IndexOf gives -1, and -1 % 2 is -1 in C#, so the alternate style is used.
        /// Repeated items share the index of their first occurrence.
        /// </summary>
        protected override Microsoft.UI.Xaml.Style? SelectStyleCore(object item, DependencyObject container)
        {
            // The container must belong to a ListView. Otherwise the cast yields null and the
            // Items access on the next line throws.
            ListView? listView = ItemsControl.ItemsControlFromItemContainer(container) as ListView;
            if (listView!.Items.IndexOf(item) % 2 == 0)
                return Globals.globalResources["DefaultListViewItemStyle"] as Style;

            return Globals.globalResources["AltListViewItemStyle"] as Style;
        }
    }


}
