/*
 * Drives the settings list page: each realized row gets pointer handlers, and hovering a row shows
 * the info icon of the first ComboSetting in its visual tree, while leaving hides it. The reset
 * menu resets the selected game's settings, then raises the settings update event.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;


namespace SnapdragonControl
{
	public sealed partial class DriverSettingPage : Page
	{
		public DriverSettingPage()
		{
			this.InitializeComponent();
		}

		private void ListViewItem_PointerEntered(object sender, PointerRoutedEventArgs e)
		{
			var item = sender as ListViewItem;
			// Returns null when the row holds no ComboSetting, which the null-conditional call
			// below tolerates.
			var control = this.FindVisualChild<ComboSetting>(item);
			control?.CheckAndShowInfoIcon(Visibility.Visible);
		}

		private void ListViewItem_PointerExited(object sender, PointerRoutedEventArgs e)
		{
			var item = sender as ListViewItem;
			var control = this.FindVisualChild<ComboSetting>(item);
			control?.CheckAndShowInfoIcon(Visibility.Collapsed);
		}

		private void ListViewItem_Click(object sender, ItemClickEventArgs e)
		{
			// Clearing the selection right after a click keeps rows from staying selected.
			GPUSettingsListView.SelectedItem = null;
		}

		private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
		{
			// Searches depth first: each child is tested before its own subtree, so the first
			// match at any depth wins.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is T typedChild)
				{
					return typedChild;
				}
				var result = FindVisualChild<T>(child);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		private void GPUSettingsListView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
		{
			// Handlers are wired only in phase 0, and only for containers that are about to show
			// an item rather than sit in the recycle queue.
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

		private void Reset_Click(object sender, RoutedEventArgs e)
		{
            if (sender is MenuFlyoutItem menuItem && menuItem.Text != null)
			{
				var text = menuItem.Text;
                // A menu text that matches neither reset still falls through and raises the update
                // event.
                if (text == Strings.SETTINGS_RESET_UNIVERSAL)
					Models.Manager.GameModel.SelectedGame.ResetSettingsToUniversal();
                else if (text == Strings.SETTINGS_RESET_APP_DEFAULT)
					Models.Manager.GameModel.SelectedGame.ResetSettingsToAppDefault();
                // Raised after either reset. The rows are rebuilt while the saved snapshot stays, so
                // the reset counts as a change and is sent when the game is saved.
                Events.Controller.UpdateSettings?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
