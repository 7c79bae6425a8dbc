using System;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace SnapdragonControl
{
    /// <summary>
    /// The selected game's settings, in two tabs: its GPU driver settings and its in-game
    /// settings.
    /// </summary>
    public sealed partial class GPUSettingsPage : Page
    {
        public GPUSettingsPage()
        {
            InitializeComponent();
            GPUSettingsNavigationView.Loaded += delegate
            {
                // Selecting the first tab raises SelectionChanged, which loads its page.
                GPUSettingsNavigationView.SelectedItem = GPUSettingsNavigationView.MenuItems.First();
            };
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            Events.View.LeavePage?.Invoke(this, new Events.PageArgs { PageType = GetType() });
            base.OnNavigatingFrom(e);
        }

        private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs e)
        {
            if (e.SelectedItem is NavigationViewItem item)
            {
                ContentFrame.Navigate(Type.GetType(PageWrapper.ToPageWrapper(item.Tag).Class), null, e.RecommendedNavigationTransitionInfo);
            }
        }
    }
}
