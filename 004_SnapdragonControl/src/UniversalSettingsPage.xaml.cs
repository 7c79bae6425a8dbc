/*
 * Code-behind for a settings list page. Containers get pointer handlers as the list prepares them,
 * and hovering an item shows the info icon of the first ComboSetting inside it, while leaving
 * hides it. Clicking an item clears the selection, reset asks the GPU settings model to restore
 * universal defaults, and navigating away raises a leave-page event carrying this page's type.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SnapdragonControl;

public sealed partial class UniversalSettingsPage : Page
{
    public UniversalSettingsPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        // Raised before the base call, so subscribers hear of it while navigation can still be
        // cancelled; with no subscribers nothing happens.
        Events.View.LeavePage?.Invoke(this, new Events.PageArgs { PageType = GetType() });
        base.OnNavigatingFrom(e);
    }

    private void ListViewItem_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        var listViewItem = sender as ListViewItem;
        // If the item holds no ComboSetting, the null-conditional call below does nothing.
        var comboSetting = FindVisualChild<ComboSetting>(listViewItem);

        comboSetting?.CheckAndShowInfoIcon(Microsoft.UI.Xaml.Visibility.Visible);
    }

    private void ListViewItem_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        var listViewItem = sender as ListViewItem;
        var comboSetting = FindVisualChild<ComboSetting>(listViewItem);

        comboSetting?.CheckAndShowInfoIcon(Microsoft.UI.Xaml.Visibility.Collapsed);
    }

    private void ListViewItem_Click(object sender, ItemClickEventArgs e)
    {
        // remove highlight
        GPUSettingsListView.SelectedItem = null;
    }

    private void GPUSettingsListView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Phase 0 is the first pass for a container, and recycled containers are skipped, so
        // handlers are only attached to containers about to show an item.
        if (args.Phase == 0 && !args.InRecycleQueue)
        {
            if (args.ItemContainer is ListViewItem item)
            {
                // A reused container already has them, so they are removed first.
                item.PointerEntered -= ListViewItem_PointerEntered;
                item.PointerExited -= ListViewItem_PointerExited;
                item.PointerEntered += ListViewItem_PointerEntered;
                item.PointerExited += ListViewItem_PointerExited;
            }
        }
    }

    private void Reset_Click(object sender, RoutedEventArgs args)
    {
        Models.Manager.GPUSettingsModel.ResetUniversalSettingsToDefault();
    }

    private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        // Depth-first search that tests each child before its descendants. A ComboSetting deep
        // inside child 0 therefore wins over one directly at child 1, and null means no match.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T tChild)
                return tChild;

            var result = FindVisualChild<T>(child);
            if (result != null)
                return result;
        }

        return null;
    }
}
