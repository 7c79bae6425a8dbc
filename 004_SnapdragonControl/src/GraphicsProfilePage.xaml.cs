/*
 * Hosts a navigation view whose menu items carry page descriptions in their tags. Choosing an item
 * raises a frame-navigation event and loads the matching page into the content frame, and each
 * completed navigation reselects the item whose tag names the loaded page type, keeping menu and
 * frame in step.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;

namespace SnapdragonControl
{
    public sealed partial class GraphicsProfilePage : Page
    {
        public GraphicsProfilePage()
        {
            this.InitializeComponent();
            // Selecting the first menu item after loading raises SelectionChanged, which navigates
            // the frame to that item's page.
            this.GraphicsProfileNavigationView.Loaded += delegate
            {
                GraphicsProfileNavigationView.SelectedItem = GraphicsProfileNavigationView.MenuItems.First();
            };
        }
        private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs e)
        {
            var navArgs = new Events.NavigateArgs();
            if (e.SelectedItem is NavigationViewItem item)
            {
                var pageWrapper = PageWrapper.ToPageWrapper(item.Tag);

                navArgs.Class = pageWrapper.Class;
                navArgs.Content = item.Content.ToString();

                Events.View.FrameNavigated?.Invoke(this, navArgs);

                // Type.GetType needs the full type name stored in the tag, the same form
                // ContentFrame_Navigated compares with FullName.
                Type pageType = Type.GetType(pageWrapper.Class);

                ContentFrame.Navigate(pageType, null, e.RecommendedNavigationTransitionInfo);
            }
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (ContentFrame.SourcePageType != null)
            {
                // When no item's tag matches the loaded page, FirstOrDefault yields null and the
                // selection is cleared.
                GraphicsProfileNavigationView.SelectedItem = GraphicsProfileNavigationView.MenuItems.Concat(
                    GraphicsProfileNavigationView.FooterMenuItems)
                    .OfType<NavigationViewItem>()
                    .FirstOrDefault(n => 
                        PageWrapper.ToPageWrapper(n.Tag).Class
                        .Equals(ContentFrame.SourcePageType
                        .FullName.ToString()));
            }
        }
    }
}
