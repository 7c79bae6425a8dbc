/*
 * A user control that shows a titled set of SystemInfo entries. Entries with an empty UriSource
 * are split into two columns, and entries with URIs feed a navigation view whose selection loads
 * an ExtensionsInfoPage into a frame. Title and Source are dependency properties. LeftItems,
 * RightItems and UriListItems are rebuilt from Source on every read rather than stored. A search
 * box narrows the page's URI list by title for the selected entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WinRT;
using WinRT.Interop;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Devices.Geolocation;
using Windows.Foundation;
using Windows.Security.Credentials;
using Windows.UI.ViewManagement;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SnapdragonControl
{
    public sealed partial class DetailInfo : UserControl
    {
        static readonly DependencyProperty TitleProp = DependencyProperty.Register("Title", typeof(string), typeof(DetailInfo), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The default collection is created once at registration, so every control that never sets
        /// Source shares that same instance.
        /// </summary>
        static readonly DependencyProperty SourceProp = DependencyProperty.Register("Source", typeof(ObservableCollection<SystemInfo>), typeof(DetailInfo), new PropertyMetadata(new ObservableCollection<SystemInfo>()));

        public DetailInfo()
        {
            InitializeComponent();
        }

        public string Title
        {
            get => (string)GetValue(TitleProp);
            set => SetValue(TitleProp, value);
        }
        public ObservableCollection<SystemInfo> Source
        {
            get => (ObservableCollection<SystemInfo>)GetValue(SourceProp);
            set => SetValue(SourceProp, value);
        }

        public ObservableCollection<SystemInfo> LeftItems
        {
            get
            {
                ObservableCollection<SystemInfo> NormalItems = new(Source.Where(x => x.UriSource.Count == 0));
                // Left takes the larger half: for 5 plain entries, Ceiling(5 / 2.0) = 3 go left.
                return new(NormalItems.Take((int)Math.Ceiling(NormalItems.Count / 2.0)));
            }
        }
        public ObservableCollection<SystemInfo> RightItems
        {
            get
            {
                ObservableCollection<SystemInfo> NormalItems = new(Source.Where(x => x.UriSource.Count == 0));
                // Skips the same rounded-up count as LeftItems, so for 5 entries the last 2 land
                // here and no entry appears in both columns.
                return new(NormalItems.Skip((int)Math.Ceiling(NormalItems.Count / 2.0)));
            }
        }

        public ObservableCollection<SystemInfo> UriListItems {
          get => new(Source.Where(x => x.UriSource.Count > 0));
        }
        /// <summary>
        /// Builds a fresh filtered collection on each read just to count it.
        /// </summary>
        public bool HasUriListItems => UriListItems.Count > 0;

        /// <summary>
        /// Null when no entry has URIs.
        /// </summary>
        public object FirstUriListItem => UriListItems.FirstOrDefault();

        private void ExtensionsNavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (args.SelectedItem is SystemInfo system)
            {
                // The handler is detached while the text is cleared, so the reset doesn't
                // re-filter the page that is about to be replaced.
                ExtensionsFilter.TextChanged -= ExtensionsFilter_TextChanged;
                ExtensionsFilter.Text = "";
                ExtensionsFilter.TextChanged += ExtensionsFilter_TextChanged;
                // A copy of the entry's URIs is passed as the navigation parameter.
                ObservableCollection<UriClass> preparedSource = new ObservableCollection<UriClass>(system.UriSource);
                ContentFrame.Navigate(typeof(ExtensionsInfoPage), preparedSource);
            }
        }

        private void ExtensionsFilter_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (ContentFrame.Content is ExtensionsInfoPage page && ExtensionsNavigationView.SelectedItem is SystemInfo system)
            {
                // Matches titles case-insensitively; empty text keeps every URI, because any
                // string contains the empty string.
                page.UriList = new ObservableCollection<UriClass>(system.UriSource.Where(x => x.Title.Contains(sender.Text, StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        public void Show(bool show)
        {
            DetailInfoGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ValueTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBlock textBlock && textBlock.Parent is FrameworkElement panel)
            {
                // Measuring with unbounded space gives the text's natural single-line width.
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                bool enableTooltip = panel.ActualWidth < textBlock.DesiredSize.Width;
                // The tooltip is only set when the text is wider than its parent; otherwise null
                // clears it. This runs once on load, so later resizes don't update it.
                ToolTipService.SetToolTip(textBlock, enableTooltip ? textBlock.Text : null);
                ToolTipService.SetPlacement(textBlock, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Mouse);
            }
        }
    }
}
