/*
 * Code-behind for a page that passes its Optimize and Refresh button clicks out as events on
 * Events.View, with no payload, and clears the list selection after each item click.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SnapdragonControl
{
    public sealed partial class InGameSettingPage : Page
    {
        public InGameSettingPage()
        {
            this.InitializeComponent();
        }
        private void ListViewItem_Click(object sender, ItemClickEventArgs e)
        {
            // Items are handled through ItemClick, so each selection is reset and no item stays
            // selected.
            InGameSettingsListView.SelectedItem = null;
        }

        private void InGameSettingsListView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
        }
        private void OptimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional invoke does nothing when no handler is subscribed.
            Events.View.OptimizeGameClicked?.Invoke(this, EventArgs.Empty);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Events.View.RefreshGameSettingsClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
